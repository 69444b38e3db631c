/*
 * Runs the resource orders part of the app, whose start page is a sync page for resource orders;
 * it handles no messages, so its lifecycle hooks do nothing.
 */
using Albelio.Solrimex.Mobile.Pages;
using Albelio.Solrimex.MobileMaui;
using Microsoft.Maui.Controls;
using AlbelioTranslations;

namespace Albelio.Solrimex.Mobile.Generic
{
    public class ResourceOrderEnvironment : EnvironmentHandler
    {
        private Page mainPage = null;
        private Albelio.Solrimex.MobileMaui.App app;
        private Page syncPage;

        public ResourceOrderEnvironment(Albelio.Solrimex.MobileMaui.App app) : base(app)
        {
            // The sync page is created together with the environment, before GetInitialPage wraps
            // it.
            this.syncPage = new SyncResourceOrdersPage();
            this.app = app;
            EnvironmentName = "Bestellingen";
        }

        public override void OnStart()
        {
        }

        public override void OnResume()
        {
        }


        public override void OnSleep()
        {
        }

        /// <summary>
        /// The navigation page is created lazily around that existing sync page and then reused.
        /// </summary>
        public override Page GetInitialPage()
        {
            if (mainPage == null)
            {
                mainPage = new NavigationPage(this.syncPage);
            }

            return mainPage;
        }

    }

}
