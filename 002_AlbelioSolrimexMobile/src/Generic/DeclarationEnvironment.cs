/*
 * Runs the declarations part of the app, which starts on a declarations dashboard inside a
 * navigation page and listens to no messages, so its start, resume and sleep hooks do nothing.
 */
using Albelio.Solrimex.Mobile.Models;
using Albelio.Solrimex.Mobile.Pages;
using Albelio.Solrimex.Mobile.Pages.Declarations;
using Albelio.Solrimex.MobileMaui;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using AlbelioTranslations;

namespace Albelio.Solrimex.Mobile.Generic
{
    public class DeclarationEnvironment : EnvironmentHandler
    {
        private Page mainPage = null;
        private Albelio.Solrimex.MobileMaui.App app;

        public DeclarationEnvironment(Albelio.Solrimex.MobileMaui.App app) : base(app)
        {
            EnvironmentName = "Declarations";
            this.app = app;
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
        /// The navigation page is created on the first call, and the same instance is returned
        /// afterwards.
        /// </summary>
        public override Page GetInitialPage()
        {
            if (mainPage == null)
            {
                mainPage = new NavigationPage(new DeclarationsDashboardPage());
            }

            return mainPage;
        }

        /// <summary>
        /// Only reopens the database; the page being shown is not replaced.
        /// </summary>
        public override void OnSyncPressed()
        {
            Albelio.Solrimex.MobileMaui.App.Database.ReOpen();
            MainThread.BeginInvokeOnMainThread(() =>
            {
            });
        }
    }

}
