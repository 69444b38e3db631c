/*
 * Runs the PoC part of the app, which opens on a PoC dashboard inside a navigation page and has no
 * message handlers, so its lifecycle hooks are empty.
 */
using Albelio.Solrimex.Mobile.Pages;
using Albelio.Solrimex.Mobile.Pages.PoC;
using Albelio.Solrimex.MobileMaui;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using AlbelioTranslations;

namespace Albelio.Solrimex.Mobile.Generic
{
    public class PoCEnvironment : EnvironmentHandler
    {
        private Page mainPage = null;
        private Albelio.Solrimex.MobileMaui.App app;

        public PoCEnvironment(Albelio.Solrimex.MobileMaui.App app) : base(app)
        {
            EnvironmentName = "PoC";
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
        /// Built on the first call; the same page is returned on later calls.
        /// </summary>
        public override Page GetInitialPage()
        {
            if (mainPage == null)
            {
                mainPage = new NavigationPage(new PoCDashboardPage());
            }

            return mainPage;
        }

        /// <summary>
        /// Reopens the database without changing the page shown.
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
