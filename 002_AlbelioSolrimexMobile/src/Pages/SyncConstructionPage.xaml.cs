/*
 * Runs a data sync with the server when the page appears, shows progress in a label, then opens a
 * new page of the type in SecondPageType. OnAppearing uses syncRunning to block overlapping runs.
 * It needs an AuthToken preference, and shows a LoginPage when there is none. The work runs on a
 * background task, and label updates and navigation are sent to the main thread. A full download
 * (options, orders, products, texts, wizards, solutions) runs when syncLargeData is set or
 * VersionHelper forces it, while a selected worksheetToSync is synced first and turns that
 * download off. Service orders, every location gathered in uniqueServiceLocations and a clean-up
 * step follow in that order.
 */
using CommunityToolkit.Mvvm.Messaging;
using Albelio.Solrimex.Api;
using Albelio.Solrimex.Mobile.Api;
using Albelio.Solrimex.Mobile.DB;
using Albelio.Solrimex.Mobile.Helpers;
using Albelio.Solrimex.Mobile.Models;
using Albelio.Solrimex.Mobile.Repositories;
using Albelio.Solrimex.Mobile.Services;
using Albelio.Solrimex.MobileMaui;
using AlbelioTranslations;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls.PlatformConfiguration;
using System.Runtime;

namespace Albelio.Solrimex.Mobile.Pages;

public partial class SyncConstructionPage : ContentPage
{
    /// <summary>
    /// When set, this worksheet is synced first and the full download is skipped; it is cleared
    /// here only when that sync fails.
    /// </summary>
    public Models.FSWorksheet worksheetToSync;
    /// <summary>
    /// Last progress text, kept so that an exception can be logged and reported with the step it
    /// happened in.
    /// </summary>
    private string lastSyncText = "";
    /// <summary>
    /// Requests the full download; it can also be set by the ResetSQLiteFiles callback or by
    /// VersionHelper, and is set back to false at the end of a run.
    /// </summary>
    public bool syncLargeData = false;

    /// <summary>
    /// Set before the background task starts and cleared on the main thread just before navigating
    /// away, so a repeated OnAppearing does nothing meanwhile.
    /// </summary>
    bool syncRunning = false;

    public SyncConstructionPage()
	{
		InitializeComponent();

    }

    /// <summary>
    /// Called from the background task: the text is stored at once, but the label is only changed
    /// on the main thread because UI controls must be touched there.
    /// </summary>
    private void showStatus(string text)
    {
        this.lastSyncText = text;
        MainThread.BeginInvokeOnMainThread(new System.Action(() =>
        {
            this.syncLabel.Text = text;
        }));
    }

    /// <summary>
    /// Starts the sync by hand through OnAppearing; a call while a run is active returns at the
    /// syncRunning check.
    /// </summary>
    public void Start()
    {
        this.OnAppearing();
    }

    /// <summary>
    /// Instantiated with Activator.CreateInstance once the sync ends, so it needs a parameterless
    /// constructor and must derive from Page for the cast to work.
    /// </summary>
    public Type SecondPageType
    {
        get;set;
    }

    protected override async void OnAppearing()
    {
        //if already running, dont do anything
        if (syncRunning)
        {
            return;
        }

        // Without a stored AuthToken no sync is attempted and the login page is shown instead.
        if (Preferences.ContainsKey("AuthToken"))
        {
            //Run in thread

            this.syncRunning = true;

            // The whole sync runs on a thread-pool task so the page stays responsive during the
            // downloads.
            await Task.Run(async () =>
            {
                showStatus(AppResources.Syncing);
                await Task.Delay(350);
                //Reset SQLite files if it is needed
                await SyncHelper.ResetSQLiteFiles(text => showStatus(text), (reset) => this.syncLargeData = reset);

                // Filled during worksheet and service-order sync with location numbers whose full
                // data is fetched further down.
                List<string> uniqueServiceLocations = new List<string>();
                DateTime start = DateTime.Now;
                try
                {
                    showStatus(AppResources.StartingDatabase);
                    var textValueCount = TextValueRepository.Instance.TextValues.Count();
                    var loadingSolution = SolutionRepository.FindSolutionByCode("LOADING");

                    showStatus(AppResources.Connecting);

                    if (await ApiClient.IsConnectionAvailable())
                    {

                        // This check can force a full download even when syncLargeData was not
                        // requested.
                        if (VersionHelper.ShouldFullSync())
                        {
                            this.syncLargeData = true;
                        }

                        //If there is a worksheet selected, only sync that
                        if (this.worksheetToSync != null)
                        {
                            // A single-worksheet sync overrides both a requested and a
                            // version-forced full download.
                            syncLargeData = false;
                            bool syncResult = await WorksheetHelper.SyncWorksheet((obj) => showStatus(obj), this.worksheetToSync, uniqueServiceLocations);
                            // On failure the run ends here: the flag and selection are cleared on
                            // the main thread and the user goes to the dashboard, not to
                            // SecondPageType.
                            if (!syncResult)
                            {
                                MainThread.BeginInvokeOnMainThread(() =>
                                {
                                    syncRunning = false;
                                    this.worksheetToSync = null;
                                    App.Current.MainPage.DisplayAlert(AppResources.UploadImage, AppResources.PhotoUploadError, AppResources.Ok);
                                    Navigation.PushAsync(new DashboardPage());
                                });
                                return;
                            }
                        }

                        // These stay null when no full download runs and are passed on as null to
                        // SyncServiceOrders and CleanUp.
                        List<ApiServiceOrderFull> serviceOrders = null;
                        List<ApiWizardDate> wizardDates = null;
                        List<string> soOrdersBeforeSync = null;
                        List<string> slOrdersBeforeSync = null;
                        if (this.syncLargeData)
                        {
                            // Numbers of orders and locations that were not added by hand, taken
                            // before the download and handed to CleanUp with the new data.
                            soOrdersBeforeSync = ServiceOrderRepository.All().Where(x => x.IsManualAdded == false).Select(x => x.No).Distinct().ToList();
                            slOrdersBeforeSync = ServiceLocationRepository.All().Where(x => x.ManuelAdded == false).Select(x => x.No).Distinct().ToList();

                            // ==== Download Options ====
                            await SyncHelper.SyncOptions(text => showStatus(text));

                            // ==== START SYNC ====
                            showStatus(AppResources.RetrieveData);

                            //Do the API Call

                            var openWorksheets = WorksheetRepository.FindOpenConstructionWorksheets();
                            // Comma-separated numbers of the open construction worksheets in the
                            // same order, e.g. worksheets with orders A and B give "A,B"; both
                            // strings stay empty when none are open.
                            string serviceOrdersNumbers = "";
                            string workOrdersNumbers = "";
                            foreach (var worksheet in openWorksheets)
                            {
                                if (serviceOrdersNumbers.Length > 0)
                                    serviceOrdersNumbers += ",";
                                serviceOrdersNumbers += worksheet.Service_Order_No;

                                if (workOrdersNumbers.Length > 0)
                                    workOrdersNumbers += ",";
                                workOrdersNumbers += worksheet.Work_Order_No;
                            }

                            // One call returns service orders, wizard dates, work orders and the
                            // last app version.
                            var result = await MyBaseService.My(serviceOrdersNumbers, workOrdersNumbers);
                            serviceOrders = result.ServiceOrders;
                            wizardDates = result.WizardDates;

                            showStatus(AppResources.ProcessAppVersion);
                            Preferences.Set("LastAppVersion", result.LastAppVersion);

                            // Work orders are truncated and replaced wholesale, not merged, keyed
                            // on Key.
                            showStatus(AppResources.ProcessWorkOrders);
                            //All the data from standard only has temporal data
                            DBModelMerger<Workorder>.TruncateAndAdd(result.WorkOrders.Select(x => MapperInstance.Instance.Mapper.Map<Workorder>(x)).ToList(), "Key");

                            await SyncHelper.SyncProducts((obj) => showStatus(obj));

                            await SyncHelper.SyncFieldservice((obj) => showStatus(obj));
                            await SyncHelper.SyncText((obj) => showStatus(obj));

                            await SyncHelper.SyncWizards((obj) => showStatus(obj), wizardDates);
                            await SyncHelper.SyncSolutions((obj) => showStatus(obj));
                           
                        }

                        // Runs on both paths; after a worksheet-only sync serviceOrders is null
                        // here.
                        await SyncHelper.SyncServiceOrders(text => showStatus(text), serviceOrders, uniqueServiceLocations);
                        

                        
                        // Forces a collection after the large merges, before the per-location
                        // downloads.
                        GC.Collect();

                        if (uniqueServiceLocations.Count > 0)
                        {
                            showStatus(AppResources.ProcessTransitsOfLocation);
                            foreach (var location in uniqueServiceLocations)
                            {
                                Console.WriteLine("Process location " + location);
                                // The {Location} placeholder is replaced by the location number so
                                // the status names the location being synced.
                                showStatus(AppResources.SyncLocation.Replace("{Location}", location));
                                var res = await ServiceLocationService.Full(location);
                                // Each location record is merged on its own as a one-item list
                                // keyed on Key.
                                DBModelMerger<Models.ServiceLocation>.Merge(new List<Models.ServiceLocation>() { MapperInstance.Instance.Mapper.Map<Models.ServiceLocation>(res.ServiceLocation) }, "Key");

                                SyncHelper.SyncListOfTransitDefFull(res.Transits, text => showStatus(text), location);
                                DBModelMerger<Models.TransitIndication>.Merge(MapperInstance.Instance.Mapper.Map<List<Models.TransitIndication>>(res.TransitIndications).ToList(), "Key");
                                DBModelMerger<Models.ExtraFieldsLogbook>.Merge(MapperInstance.Instance.Mapper.Map<List<Models.ExtraFieldsLogbook>>(res.ExtraFieldsLogbook).ToList(), "Key");

                                await SyncHelper.SyncLocationComponents(text => showStatus(text), res);

                                if (res.ServiceLocation.Download_All_Pictures)
                                {
                                    //Sync all pictures
                                    showStatus("Downloaden foto's van locatie");

                                    // Pictures are cached per location under
                                    // AppDataDirectory/AlbelioCache/<location No>, and the folder
                                    // is created on first use.
                                    string cacheFolder = FileSystem.AppDataDirectory + "/AlbelioCache/" + res.ServiceLocation.No;
                                    if (!Directory.Exists(cacheFolder))
                                    {
                                        Directory.CreateDirectory(cacheFolder);
                                    }
                                    foreach (ApiTransitPicture picture in res.Transits.SelectMany(x => x.Pictures))
                                    {
                                        //Download when public url available
                                        if (!string.IsNullOrWhiteSpace(picture.PublicUrl))
                                        {
                                            // Only pictures with a non-blank PublicUrl are
                                            // downloaded; the others are skipped.
                                            await DownloadService.GetPublicFile(picture.PublicUrl, picture.File, cacheFolder);
                                        }
                                    }
                                }

                            }

                            //Reindex the photos
                            showStatus(AppResources.IndexingPhotos);
                            // Reindexing runs once after all locations, and only when at least one
                            // location was processed.
                            App.Database.ReindexPhotos();
                        }

                        // Clean-up gets both the new data and the earlier snapshots, which are
                        // null when no full download ran.
                        await SyncHelper.CleanUp(text => showStatus(text), serviceOrders, soOrdersBeforeSync, wizardDates, uniqueServiceLocations, slOrdersBeforeSync);

                        if (this.syncLargeData)
                        {
                            // Reached only when no exception occurred, so the last-download marker
                            // records completed full downloads only.
                            VersionHelper.UpdateLastDownload();
                        }

                    }
                    else
                    {
                        MainThread.BeginInvokeOnMainThread(() => 
                        App.Current.MainPage.DisplayAlert(AppResources.Syncing, AppResources.NoConnection, AppResources.Ok));
                        //Connection unavailable

                    }

                }
                catch (Exception ex)
                {
                    // The run is not aborted: after logging and the alert it falls through to the
                    // timing message and navigation like a successful run.
                    ErrorService.Add("syncpage", lastSyncText + " -- " + ex.ToString());
                    MainThread.BeginInvokeOnMainThread(() => 
                                                            App.Current.MainPage.DisplayAlert(AppResources.Syncing, AppResources.SyncProblemInFunction.Replace("{Function}", lastSyncText), AppResources.Ok));
                }

                // Elapsed time as the TotalSeconds string, e.g. a run that took 3.25 seconds gives
                // "3.25" in the message.
                showStatus(AppResources.ReadyInSeconds.Replace("{AmountOfSeconds}", (DateTime.Now - start).TotalSeconds.ToString()));

                //Open the next page
                MainThread.BeginInvokeOnMainThread(() =>
                {
                    syncRunning = false;
                    // Reached after success, after a missing connection or after an exception;
                    // only a failed worksheet sync returns earlier.
                    Page nextPage = (Page) Activator.CreateInstance(this.SecondPageType);
                    Navigation.PushAsync(nextPage);
                });

                // Clears the label and resets the full-download flag so the next appearance starts
                // a normal sync.
                showStatus("");
                this.syncLargeData = false;

                
            });
            
        } else
        {


            // The login page re-measures this page when it disappears; no sync starts until the
            // page appears again.
            LoginPage login = new LoginPage();
            login.Disappearing += (sender, e) => {
                InvalidateMeasure();
            };

            //Perform the login as last step
            await Navigation.PushAsync(login);

        }
    }

    /// <summary>
    /// Returning true consumes the hardware back press, so the user cannot leave the page this way.
    /// </summary>
    protected override bool OnBackButtonPressed()
    {
        //Disable going back using the hardware button
        return true;
    }
}
