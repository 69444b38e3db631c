/*
 * Runs a sync each time the page appears and no earlier sync is still running, and shows each
 * step's status on a label. If a connection is available, it first syncs the assigned worksheet,
 * then downloads full data for each manually added service location and merges it into the local
 * database. A failed worksheet sync shows an alert and opens the main dashboard instead. Every
 * other path ends on the markers dashboard, and an exception is logged together with the last
 * reported step.
 */
using AlbelioTranslations;
using Albelio.Solrimex.Api;
using Albelio.Solrimex.Mobile.Api;
using Albelio.Solrimex.Mobile.DB;
using Albelio.Solrimex.Mobile.Helpers;
using Albelio.Solrimex.Mobile.Models;
using Albelio.Solrimex.Mobile.Repositories;
using Albelio.Solrimex.Mobile.Services;
using CommunityToolkit.Mvvm.Input;

namespace Albelio.Solrimex.Mobile.Pages.Markers;

public partial class MarkersSyncPage : ContentPage
{
    public FSWorksheet worksheetToSync { get; set; }

    /// <summary>
    /// Holds the latest status text so the catch block can name the step in which the failure
    /// happened.
    /// </summary>
    string lastSyncText = "";
    /// <summary>
    /// A second OnAppearing that arrives while a sync is in progress returns at once instead of
    /// starting another run.
    /// </summary>
    bool syncRunning = false;

    public MarkersSyncPage()
    {
        InitializeComponent();
    }

    protected override async void OnAppearing()
    {
        if (syncRunning)
            return;

        syncRunning = true;

        showStatus(AppResources.Syncing);
        try
        {
            await Task.Delay(500);
            showStatus(AppResources.Connecting);
            if (await ApiClient.IsConnectionAvailable())
            {
                List<String> uniqueServiceLocations = new();
                // With no worksheet assigned, the upload step is skipped and only the location
                // refresh runs.
                if (worksheetToSync != null)
                    if (!await WorksheetHelper.SyncWorksheet((obj) => showStatus(obj), worksheetToSync, uniqueServiceLocations)) {
                        // Resets the flag and worksheet on the main thread before going to the
                        // main dashboard. The return below also skips the location refresh and the
                        // final navigation.
                        MainThread.BeginInvokeOnMainThread(() =>
                        {
                            syncRunning = false;
                            worksheetToSync = null;
                            
                            Application.Current.MainPage
                                .DisplayAlert(AppResources.UploadImage, AppResources.PhotoUploadError, AppResources.Ok);
                            Navigation.PushAsync(new DashboardPage());
                        });
                        return;
                    }

            
                // Only locations flagged ManuelAdded are refreshed.
                List<ServiceLocation> localServiceLocations = ServiceLocationRepository.All().FindAll(x => x.ManuelAdded == true);

                foreach (ServiceLocation location in localServiceLocations)
                {
                    showStatus(AppResources.SyncLocation.Replace("{Location}", location.No));
                        ApiServiceLocationFull response = await ServiceLocationService.Full(location.No);
                    // A null response merges nothing for that location, and the loop moves on to
                    // the next one.
                    if (response != null)
                    {
                        showStatus(AppResources.ProcessLocation.Replace("{Location}", location.No));
                        List<ServiceLocation> list =
                            new()
                            {
                                MapperInstance.Instance.Mapper.Map<ServiceLocation>(response.ServiceLocation)
                            };

                        // The flag is set on the mapped copy before merging, so the stored record
                        // stays marked as manually added and is picked up again by the next sync.
                        list.ForEach(x => x.ManuelAdded = true);
                        DBModelMerger<ServiceLocation>.Merge(list, "Key");

                        // Transits, components, indications and logbook extra fields are merged
                        // after the location record itself.
                        SyncHelper.SyncListOfTransitDefFull(response.Transits, (text) => showStatus(text),
                            response.ServiceLocation.No);
                        await SyncHelper.SyncLocationComponents((text) => showStatus(text),
                            response);
                        DBModelMerger<TransitIndication>.Merge(
                            MapperInstance.Instance.Mapper.Map<List<TransitIndication>>(response
                                .TransitIndications).ToList(), "Key");
                        DBModelMerger<ExtraFieldsLogbook>.Merge(
                            MapperInstance.Instance.Mapper.Map<List<ExtraFieldsLogbook>>(response
                                .ExtraFieldsLogbook).ToList(), "Key");
                    }
                }
            }
        }
        catch (Exception ex)
        {
            // As on the other sync pages, the failure is reported with the step it happened in.
            ErrorService.Add("syncpage-markers", lastSyncText + " -- " + ex.ToString());
            // Awaiting the alert means it is dismissed before the navigation below runs.
            await MainThread.InvokeOnMainThreadAsync(() =>
                DisplayAlert(AppResources.Syncing, AppResources.SyncProblemInFunction.Replace("{Function}", lastSyncText), AppResources.Ok));
        }

        // Reached after success, after an exception, or with no connection; only the
        // worksheet-failure path bypasses it.
        syncRunning = false;
        Navigation.PushAsync(new MarkersDashboardPage(), animated: true);
    }

    /// <summary>
    /// Stores the text for error reporting, then updates the label on the main thread because sync
    /// callbacks can arrive from background work.
    /// </summary>
    void showStatus(string text)
    {
        lastSyncText = text;

        MainThread.BeginInvokeOnMainThread(() => { syncLabel.Text = text; });
    }

    protected override bool OnBackButtonPressed()
    {
        // Consumes the hardware back button, including while a sync is running.
        return true;
    }
}
