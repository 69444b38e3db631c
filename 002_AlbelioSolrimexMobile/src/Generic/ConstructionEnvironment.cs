/*
 * Runs the construction part of the app, starting on a sync page whose SecondPageType is
 * DashboardPage. While active, it handles two app-wide messages. "worksheet_ready_for_save" saves
 * the worksheet on a background thread. "worksheet_send_button_pressed" replaces the main page
 * with a sync page for that worksheet. Handlers are registered on start and resume and removed on
 * sleep. The isSaving and isSending flags drop messages that arrive while a save or a page swap is
 * still running.
 */
using System;
using System.Threading.Tasks;

using Albelio.Solrimex.Mobile.Pages;
using Albelio.Solrimex.Mobile.ViewModels;
using Albelio.Solrimex.Mobile.Helpers;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using AlbelioTranslations;
using Albelio.Solrimex.MobileMaui;
using Albelio.Solrimex.Mobile.Repositories;

namespace Albelio.Solrimex.Mobile.Generic
{
    using Api = Albelio.Solrimex.Api;
    public class ConstructionEnvironment : EnvironmentHandler
    {
        /// <summary>
        /// Set while a save runs; save messages arriving in the meantime are dropped, not queued.
        /// </summary>
        public bool isSaving { get; set; }
        public bool isSending { get; set; }

        private SyncConstructionPage syncPage;

        private Page mainPage = null;
        private Albelio.Solrimex.MobileMaui.App app;

        public ConstructionEnvironment(Albelio.Solrimex.MobileMaui.App app) : base(app)
        {
            EnvironmentName = AppResources.Construction;
            this.app = app;
        }

        public override void OnStart()
        {
            subscribeOnMessageCenter();
        }

        /// <summary>
        /// Clears both flags so that a save or send cut off by sleep does not block the handlers
        /// after resume.
        /// </summary>
        public override void OnSleep()
        {
            isSaving = false;
            isSending = false;
            MessagingCenter.Unsubscribe<Microsoft.Maui.Controls.Application, WorksheetViewModel>(this.app, "worksheet_ready_for_save");
            MessagingCenter.Unsubscribe<Microsoft.Maui.Controls.ContentView, Albelio.Solrimex.Mobile.Models.FSWorksheet>(this.app, "worksheet_send_button_pressed");
        }

        public override void OnResume()
        {
            subscribeOnMessageCenter();
        }

        /// <summary>
        /// Created once and reused; OnSyncPressed and the send handler later replace it with new
        /// pages.
        /// </summary>
        public override Page GetInitialPage()
        {
            if (mainPage == null)
            {
                syncPage = new SyncConstructionPage();
                syncPage.SecondPageType = typeof(DashboardPage);
                mainPage = new NavigationPage(syncPage);
            }

            return mainPage;
        }

        /// <summary>
        /// The database is reopened first; then a new sync page with syncLargeData set is built on
        /// the main thread and made the app's main page.
        /// </summary>
        public override void OnSyncPressed()
        {
            isSaving = false;
            Albelio.Solrimex.MobileMaui.App.Database.ReOpen();
            MainThread.BeginInvokeOnMainThread(() =>
            {
                syncPage = new SyncConstructionPage();
                syncPage.SecondPageType = typeof(DashboardPage);
                syncPage.syncLargeData = true;
                mainPage = new NavigationPage(syncPage);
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
                // A worksheet with no number and no local record status yet is marked as new and
                // finished before it is saved.
                if(String.IsNullOrWhiteSpace(worksheet.Worksheet.No) && worksheet.Worksheet.RecordStatus == Api.LocalRecordStatus.NONE)
                {
                    worksheet.Worksheet.RecordStatus = Api.LocalRecordStatus.NEW_AND_FINISHED;
                }
                // SaveWorksheet runs off the UI thread. The finally block and the continuation
                // both clear isSaving, so the flag is released whether the save succeeds or
                // throws.
                Task task = Task.Run(() =>
                {
                    try
                    {
                        WorksheetHelper.SaveWorksheet(worksheet);
                    }
                    catch(Exception ex)
                    {
                        System.Diagnostics.Debug.WriteLine(ex);
                        isSaving = false;
                    }
                    finally
                    {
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
                MainThread.BeginInvokeOnMainThread(() =>
                {
                    syncPage = new SyncConstructionPage();
                    syncPage.SecondPageType = typeof(DashboardPage);
                    syncPage.worksheetToSync = worksheet;
                    mainPage = new NavigationPage(syncPage);
                    this.app.MainPage = mainPage;
                    // isSending is cleared only once the page swap has run on the main thread, so
                    // a second press before then is ignored.
                    isSending = false;
                });
                
            });
        }
    }

}
