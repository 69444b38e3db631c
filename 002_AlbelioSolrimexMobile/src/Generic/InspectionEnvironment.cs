/*
 * Runs the inspections part of the app, starting on a sync page for inspections. While active, it
 * handles two messages: one to send inspections and one to sync a given service location. Each
 * builds a new sync page with the matching option set and makes it the app's main page on the main
 * thread. Handlers are registered on start and resume and dropped on sleep.
 */
using Albelio.Solrimex.Api;
using Albelio.Solrimex.Mobile.Pages;
using Albelio.Solrimex.MobileMaui;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using AlbelioTranslations;
using System;

namespace Albelio.Solrimex.Mobile.Generic
{
    public class InspectionEnvironment : EnvironmentHandler
    {
        private Page mainPage = null;
        private Albelio.Solrimex.MobileMaui.App app;
        private SyncInspectionPage syncPage;

        public InspectionEnvironment(Albelio.Solrimex.MobileMaui.App app) : base(app)
        {
            EnvironmentName = AppResources.Inspections;
            this.app = app;
        }

        public override void OnStart()
        {
            subscribeOnMessageCenter();
        }

        public override void OnResume()
        {
            subscribeOnMessageCenter();
        }

        /// <summary>
        /// Drops both handlers, each in the form it was subscribed in, so that resubscribing on
        /// resume registers each of them only once.
        /// </summary>
        public override void OnSleep()
        {
            MessagingCenter.Unsubscribe<ContentView>(this.app, "sync_inspections_pressed");
            MessagingCenter.Unsubscribe<ContentView, ApiServiceLocation>(this.app, "sync_location_button_pressed");
        }

        /// <summary>
        /// The first page is built once and kept; the message handlers and OnSyncPressed swap in
        /// new pages afterwards.
        /// </summary>
        public override Page GetInitialPage()
        {
            if (mainPage == null)
            {
                mainPage = new NavigationPage(new SyncInspectionPage());
            }

            return mainPage;
        }

        /// <summary>
        /// Reopens the database, then shows a new sync page set to sync locations.
        /// </summary>
        public override void OnSyncPressed()
        {
            Albelio.Solrimex.MobileMaui.App.Database.ReOpen();
            MainThread.BeginInvokeOnMainThread(() =>
            {
                this.syncPage = new SyncInspectionPage();
                this.syncPage.SyncLocations = true;
                mainPage = new NavigationPage(this.syncPage);
                this.app.MainPage = mainPage;
            });
        }

        private void subscribeOnMessageCenter()
        {
            // Reopens the database before the sync page that sends inspections is built.
            MessagingCenter.Subscribe<ContentView>(this.app, "sync_inspections_pressed", async (obj) =>
            {
                Albelio.Solrimex.MobileMaui.App.Database.ReOpen();
                MainThread.BeginInvokeOnMainThread(() =>
                {
                    this.syncPage = new SyncInspectionPage();
                    this.syncPage.SendInspections = true;
                    mainPage = new NavigationPage(this.syncPage);
                    this.app.MainPage = mainPage;
                });
            });

            // The service location carried by the message is handed to the new sync page as the
            // one to sync.
            MessagingCenter.Subscribe<ContentView, ApiServiceLocation>(this.app, "sync_location_button_pressed", async (obj, serviceLocation) =>
            {
                MainThread.BeginInvokeOnMainThread(() =>
                {
                    this.syncPage = new SyncInspectionPage();
                    this.syncPage.ApiServiceLocationToSync = serviceLocation;
                    mainPage = new NavigationPage(this.syncPage);
                    this.app.MainPage = mainPage;
                });
            });
        }
    }

}
