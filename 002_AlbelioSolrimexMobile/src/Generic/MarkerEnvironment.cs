/*
 * Runs the markers part of the app, starting on a sync page whose SecondPageType is
 * MarkersDashboardPage. While active, it handles the "worksheet_ready_for_save" and
 * "worksheet_send_button_pressed" messages. Saving runs on a background thread guarded by
 * isSaving. Sending, guarded by isSending, replaces the main page with a sync page for the given
 * worksheet. Handlers are registered on start and resume and removed on sleep, and both flags are
 * reset at each of those points.
 */
using System;
using System.Threading.Tasks;

using Albelio.Solrimex.Mobile.Pages;
using Albelio.Solrimex.Mobile.ViewModels;
using Albelio.Solrimex.Mobile.Helpers;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Albelio.Solrimex.MobileMaui;

using Albelio.Solrimex.Mobile.Repositories;
using Microsoft.Maui.Controls.Xaml;
using System.Security.Authentication;

namespace Albelio.Solrimex.Mobile.Generic
{
    using Api = Albelio.Solrimex.Api;
    public class MarkerEnvironment : EnvironmentHandler
    {
        private Page mainPage = null;
        private Albelio.Solrimex.MobileMaui.App app;

        private SyncConstructionPage syncPage;
        /// <summary>
        /// While true, further save messages are ignored rather than queued.
        /// </summary>
        public bool isSaving { get; set; }
        public bool isSending { get; set; }

        public MarkerEnvironment(Albelio.Solrimex.MobileMaui.App app) : base(app)
        {
            this.app = app;
            EnvironmentName = "Markers";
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
        /// Unsubscribes with the same sender and argument types used when subscribing, so that
        /// resume registers each handler afresh.
        /// </summary>
        public override void OnSleep()
        {
            isSaving = false;
            isSending = false;
            MessagingCenter.Unsubscribe<Microsoft.Maui.Controls.Application, WorksheetViewModel>(this.app, "worksheet_ready_for_save");
            MessagingCenter.Unsubscribe<Microsoft.Maui.Controls.ContentView, Albelio.Solrimex.Mobile.Models.FSWorksheet>(this.app, "worksheet_send_button_pressed");
        }

        public override Page GetInitialPage()
        {
            if (mainPage == null)
            {
                syncPage = new SyncConstructionPage();
                syncPage.SecondPageType = typeof(Albelio.Solrimex.Mobile.Pages.Markers.MarkersDashboardPage);
                mainPage = new NavigationPage(syncPage);
            }

            return mainPage;
        }

        /// <summary>
        /// isSaving is cleared first; then the database is reopened and a sync page with
        /// syncLargeData set is shown on the main thread.
        /// </summary>
        public override void OnSyncPressed()
        {
            this.isSaving = false;
            Albelio.Solrimex.MobileMaui.App.Database.ReOpen();
            MainThread.BeginInvokeOnMainThread(() =>
            {
                this.syncPage = new SyncConstructionPage();
                this.syncPage.SecondPageType = typeof(Albelio.Solrimex.Mobile.Pages.Markers.MarkersDashboardPage);
                this.syncPage.syncLargeData = true;
                this.mainPage = new NavigationPage(this.syncPage);
                this.app.MainPage = mainPage;
            });
        }

        private void subscribeOnMessageCenter()
        {
            isSaving = false;
            isSending = false;
            MessagingCenter.Subscribe<Microsoft.Maui.Controls.Application, WorksheetViewModel>(this.app, "worksheet_ready_for_save", (arg1, worksheet) =>
            {
                if (isSaving)
                {
                    return;
                }
                isSaving = true;
                // A worksheet without a number whose record status is still NONE is marked new and
                // finished before saving.
                if (String.IsNullOrWhiteSpace(worksheet.Worksheet.No) && worksheet.Worksheet.RecordStatus == Api.LocalRecordStatus.NONE)
                {
                    worksheet.Worksheet.RecordStatus = Api.LocalRecordStatus.NEW_AND_FINISHED;
                }
                // If SaveWorksheet throws, the exception is written to debug output. The
                // continuation clears isSaving once the task ends either way, so later saves are
                // not blocked.
                Task task = Task.Run(() =>
                {
                    try
                    {
                        WorksheetHelper.SaveWorksheet(worksheet);
                    }
                    catch (Exception ex)
                    {
                        System.Diagnostics.Debug.WriteLine(ex);
                        isSaving = false;
                    }
                });

                task.ContinueWith((e) =>
                {
                    isSaving = false;
                });
            });

            MessagingCenter.Subscribe<Microsoft.Maui.Controls.ContentView, Albelio.Solrimex.Mobile.Models.FSWorksheet>(this.app, "worksheet_send_button_pressed", async (obj, worksheet) =>
            {

                if (isSending)
                {
                    return;
                }
                isSending = true;
                // isSending stays set until the new page is in place on the main thread, so
                // repeated presses in between are dropped.
                MainThread.BeginInvokeOnMainThread(() =>
                {
                    syncPage = new SyncConstructionPage();
                    syncPage.SecondPageType = typeof(Albelio.Solrimex.Mobile.Pages.Markers.MarkersDashboardPage);
                    syncPage.worksheetToSync = worksheet;
                    mainPage = new NavigationPage(syncPage);
                    this.app.MainPage = mainPage;
                    isSending = false;
                });
            });
        }
    }

}
