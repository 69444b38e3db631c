/*
 * Runs the survey part of the app, starting on a survey sync page. While active, it listens for
 * "sync_location_button", which carries a service location and replaces the main page with a new
 * sync page for that location. The handler is registered on start and resume and removed on sleep.
 */
using Albelio.Solrimex.Api;
using Albelio.Solrimex.Mobile.Pages.PoC;
using Albelio.Solrimex.Mobile.Pages.Survey;
using Albelio.Solrimex.MobileMaui;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using System;

namespace Albelio.Solrimex.Mobile.Generic
{
    public class SurveyEnvironment : EnvironmentHandler
    {
        private Page mainPage = null;
        private Albelio.Solrimex.MobileMaui.App app;
        private SurveyDashboardPage dashboardPage;
        private SyncSurveyPage syncPage;

        public SurveyEnvironment(Albelio.Solrimex.MobileMaui.App app) : base(app)
        {
            this.app = app;
            EnvironmentName = "Opname";
        }
        public override void OnStart()
        {
            this.subscribe();
        }
        public override void OnResume()
        {
            this.subscribe();
        }

        private void subscribe()
        {
            MessagingCenter.Subscribe<ContentView, ApiServiceLocation>(this.app, "sync_location_button", async (obj, serviceLocation) =>
            {
                MainThread.BeginInvokeOnMainThread(() =>
                {
                    this.syncPage = new SyncSurveyPage();
                    this.syncPage.ApiServiceLocationToSync = serviceLocation;
                    mainPage = new NavigationPage(this.syncPage);
                    
                    this.app.MainPage = mainPage;
                });

            });
        }

        public override void OnSleep()
        {
            MessagingCenter.Unsubscribe<ContentView, ApiServiceLocation>(this.app, "sync_location_button");
        }

        /// <summary>
        /// Built once on the first call; the message handler later swaps in new pages.
        /// </summary>
        public override Page GetInitialPage()
        {
            if (mainPage == null)
            {
                this.syncPage = new SyncSurveyPage();
                mainPage = new NavigationPage(this.syncPage);
            }

            return mainPage;
        }

        /// <summary>
        /// Returns to the root page of the current navigation page rather than building a new sync
        /// page; mainPage must already have been set by GetInitialPage or the handler.
        /// </summary>
        public override void OnSyncPressed()
        {
            this.mainPage.Navigation.PopToRootAsync();
        }
    }

}
