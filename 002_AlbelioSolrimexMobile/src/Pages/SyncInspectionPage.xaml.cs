/*
 * Runs one sync pass each time the page appears, then opens the inspections dashboard. If an auth
 * token is stored and the server is reachable, the pass does one of two things. It either uploads
 * locally stored inspection lines, with their markers and pictures, or it downloads reference data
 * and service locations. Which path runs depends on the three public properties the caller sets
 * before showing the page. Every step reports through showStatus, which also records the text, so
 * a failure can be logged and shown against the step that was running. The syncRunning flag
 * ignores repeat appearances while a pass is in progress; with no token stored, the login page is
 * pushed instead.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using AutoMapper;
using Albelio.Solrimex.Api;
using Albelio.Solrimex.Mobile.Api;
using Albelio.Solrimex.Mobile.DB;
using Albelio.Solrimex.Mobile.Helpers;
using Albelio.Solrimex.Mobile.Models;
using Albelio.Solrimex.Mobile.Repositories;
using Albelio.Solrimex.Mobile.Services;
using AlbelioTranslations;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.PlatformConfiguration;
using Microsoft.Maui.Controls.PlatformConfiguration.iOSSpecific;
using Application = Microsoft.Maui.Controls.Application;
using Microsoft.Maui.Storage;

namespace Albelio.Solrimex.Mobile.Pages;

public partial class SyncInspectionPage : ContentPage
{
    /// <summary>
    /// Set true when a pass starts and reset only inside the main-thread callback that pushes the
    /// dashboard, so OnAppearing calls during a running pass return at once.
    /// </summary>
    private bool syncRunning = false;
    /// <summary>
    /// Holds the latest status message so the catch block can name the step that was in progress
    /// when an exception escaped.
    /// </summary>
    private string lastSyncText = "";

    public SyncInspectionPage()
    {
        InitializeComponent();
    }

    /// <summary>
    /// When set and SendInspections is false, only this location is fetched instead of the general
    /// refresh; it is set back to null once that fetch returns, so the next appearance runs a
    /// normal pass.
    /// </summary>
    public ApiServiceLocation ApiServiceLocationToSync { get; set; }

    /// <summary>
    /// Selects the upload path. It is reset before the upload loop starts, so the next appearance
    /// does not upload again even if this pass throws midway.
    /// </summary>
    public bool SendInspections { get; set; }

    /// <summary>
    /// Forces the option, text, solution and category download even when categories are already
    /// cached, and re-fetches every location flagged ManuelAdded.
    /// </summary>
    public bool SyncLocations { get; set; }

    /// <summary>
    /// Being async void, any exception outside the try block is not observed by a caller.
    /// Exceptions inside the try are caught, and the dashboard is pushed whether the pass succeeded
    /// or not.
    /// </summary>
    protected override async void OnAppearing()
    {
        if (syncRunning)
            return;


        // Only the presence of the stored key is checked here, not whether the token is still
        // accepted.
        if (Preferences.ContainsKey("AuthToken"))
        {
            syncRunning = true;
            showStatus(AppResources.Syncing);

            try
            {
                await Task.Delay(500);
                showStatus(AppResources.Connecting);

                if (await ApiClient.IsConnectionAvailable())
                {
                    if (SendInspections)
                    {
                        SendInspections = false;

                        // Each stored line is sent on its own. Cleanup runs only when the server
                        // returns the line with SyncStatus Unchanged, so any other outcome leaves
                        // it to be sent on a later pass.
                        var inspectionsToSync = InspectionLineRepository.All();

                        foreach (var inspection in inspectionsToSync)
                        {
                            var inspectionFull = new ApiInspectionLineFull();
                            inspectionFull.Inspection = MapperInstance.Instance.Mapper.Map<ApiInspectionLine>(inspection);

                            // The marker is looked up by transit code and attached only when it
                            // has local changes or is Scrapped or Lost; other markers go out as
                            // null.
                            var marker = MarkerRepository.FindByCode(inspection.Transit_Code);

                            if (marker != null)
                            {
                                if (marker.SyncStatus == SyncStatus.Changed || marker.MarkerState == MarkerState.Scrapped || marker.MarkerState == MarkerState.Lost )
                                {
                                    inspectionFull.Marker = MapperInstance.Instance.Mapper.Map<ApiMarker>(marker);
                                }
                            }

                            var pics = TransitPictureRepository.FindInputByGuid(inspection.LocalGuid);

                            // Only the first picture is used. If its file is missing from the
                            // cache, or the upload returns false, the inspection line itself is
                            // not sent in this pass.
                            if (pics.Count > 0)
                            {
                                var pic = pics[0];
                                inspectionFull.Picture = MapperInstance.Instance.Mapper.Map<ApiTransitPicture>(pic);
                                // Pictures are cached per SL value, for example SL "123" gives
                                // AppDataDirectory/AlbelioCache/123/ plus the picture's file name.
                                var cachePath = FileSystem.AppDataDirectory + "/AlbelioCache/" + inspection.SL + "/";
                                var imagePath = System.IO.Path.Combine(cachePath, pic.File);

                                if (System.IO.File.Exists(imagePath))
                                {
                                    showStatus(AppResources.UploadImage);
                                    var success = await ApiClient.UploadFile(imagePath, pic.ServiceLocationNoFixed);

                                    if (success)
                                    {
                                        showStatus(AppResources.SendTransitCode.Replace("{Code}", inspection.Transit_Code));

                                        var result = await InspectionLineService.Add(inspectionFull);

                                        // On acceptance, a returned marker with a positive Id and
                                        // Unchanged status is marked Unchanged locally under that
                                        // server Id. After that the local inspection and picture
                                        // are cleaned up and the cached image file is deleted.
                                        if(result.Inspection.SyncStatus == SyncStatus.Unchanged)
                                        {
                                            if(result.Marker != null && result.Marker.SyncStatus == SyncStatus.Unchanged && result.Marker.Id > 0)
                                            {
                                                MarkerRepository.UpdateRecordStateToUnchanged(marker.InternalKey, result.Marker.Id);
                                            }

                                            InspectionHelper.Cleanup(inspection, pic);
                                            System.IO.File.Delete(imagePath);
                                        }
                                    }
                                }
                            }
                            else
                            {
                                // Without a stored picture the line is sent directly, and cleanup
                                // gets a null picture.
                                showStatus(AppResources.SendTransitCode.Replace("{Code}", inspection.Transit_Code));
                                var result = await InspectionLineService.Add(inspectionFull);

                                if (result.Inspection.SyncStatus == SyncStatus.Unchanged)
                                {
                                    if (result.Marker != null && result.Marker.SyncStatus == SyncStatus.Unchanged && result.Marker.Id > 0)
                                    {
                                        MarkerRepository.UpdateRecordStateToUnchanged(marker.InternalKey, result.Marker.Id);
                                    }

                                    InspectionHelper.Cleanup(inspection, null);
                                }
                            }
                        }


                    }
                    else
                    {

                        var reindexVersion = ServiceSettings.ReIndexVersion;

                        // When a reindex is due for this version, every file in the top level of
                        // AlbelioCache whose full path contains "sqlite" is deleted. Subfolders
                        // such as the per-SL picture folders are not searched.
                        if(VersionHelper.ReIndexAfterUpdateVersion(reindexVersion))
                        {
                            showStatus(AppResources.InitUpdate.Replace("{Version}", reindexVersion.ToString()));
                            await Task.Delay(1000);

                            //Delete old cache
                            var cachePath = FileSystem.AppDataDirectory + "/AlbelioCache/";
                            var files = System.IO.Directory.GetFiles(cachePath);
                            foreach(var file in files)
                            {
                                if(file.Contains("sqlite"))
                                {
                                    System.IO.File.Delete(file);
                                }
                            }
                        }


                        if (ApiServiceLocationToSync != null)
                        {
                            showStatus(AppResources.SyncLocation.Replace("{Location}", ApiServiceLocationToSync.No));
                            // A null result skips the merge, but the property is still cleared
                            // below.
                            var result = await ServiceLocationService.Full(ApiServiceLocationToSync.No);

                            if (result != null)
                            {
                                var locs = new List<ServiceLocation>()
                                {
                                    MapperInstance.Instance.Mapper.Map<ServiceLocation>(result.ServiceLocation)
                                };
                                // The ManuelAdded flag is what the SyncLocations branch filters on
                                // later to re-fetch this location. The merge matches existing rows
                                // by the "Key" member.
                                locs.ForEach(x => x.ManuelAdded = true);
                                DBModelMerger<ServiceLocation>.Merge(locs, "Key");

                                // Transit definitions are synced without awaiting, and location
                                // components with awaiting, each forwarding progress text to the
                                // label.
                                SyncHelper.SyncListOfTransitDefFull(result.Transits, (text) => { showStatus(text); }, result.ServiceLocation.No);
                                await SyncHelper.SyncLocationComponents((text) => { showStatus(text); }, result);
                            }

                            ApiServiceLocationToSync = null;
                        }
                        else
                        {
                            // The four reference downloads run in sequence, each reporting its own
                            // status, when no categories are cached yet or a full refresh was
                            // requested.
                            if(InspectionCategoryRepository.Instance.Categories.Count == 0 || SyncLocations)
                            {
                                await SyncHelper.SyncOptions((text) => { showStatus(text); });
                                await SyncHelper.SyncText((text) => { showStatus(text); });
                                await SyncHelper.SyncSolutions((obj) => { showStatus(obj); });
                                await SyncHelper.SyncInspectionCategories((obj) => { showStatus(obj); });
                            }
                            else
                            {
                                // With categories already cached, the text value repository
                                // instance is accessed and the solution repository is cleared
                                // instead of downloading.
                                showStatus(AppResources.LoadingCaches);

                                var textValueCount = TextValueRepository.Instance.TextValues.Count();
                                SolutionRepository.Clear();
                            }

                            if(SyncLocations)
                            {
                                // Every location flagged ManuelAdded is fetched again one by one.
                                // A null result skips that location without stopping the loop.
                                var locations = ServiceLocationRepository.All();
                                var addedLocations = locations.FindAll(x => x.ManuelAdded);

                                foreach (var location in addedLocations)
                                {
                                    showStatus(AppResources.SyncLocation.Replace("{Location}", location.No));
                                    var result = await ServiceLocationService.Full(location.No);

                                    if (result != null)
                                    {
                                        showStatus(AppResources.ProcessLocation.Replace("{Location}", location.No));
                                        var locs = new List<ServiceLocation>()
                                        {
                                            MapperInstance.Instance.Mapper.Map<ServiceLocation>(result.ServiceLocation)
                                        };
                                        locs.ForEach(x => x.ManuelAdded = true);
                                        DBModelMerger<ServiceLocation>.Merge(locs, "Key");

                                        SyncHelper.SyncListOfTransitDefFull(result.Transits, (text) => { showStatus(text); }, result.ServiceLocation.No);
                                        await SyncHelper.SyncLocationComponents((text) => { showStatus(text); }, result);
                                    }
                                }
                            }
                        }
                    }
                }
                else
                {
                    // The alert is raised on the main thread. The pass still falls through to the
                    // dashboard navigation below.
                    MainThread.BeginInvokeOnMainThread(() =>
                    {
                        Application.Current.MainPage.DisplayAlert(AppResources.Syncing, AppResources.NoConnection, AppResources.Ok);
                    });
                }
            }
            catch (Exception ex)
            {
                // The log entry combines the last status text with the full exception text. The
                // alert inserts that same status text into the SyncProblemInFunction message.
                ErrorService.Add("syncpage-inspection", this.lastSyncText + " -- " + ex.ToString());
                MainThread.BeginInvokeOnMainThread(() =>
                {
                    Application.Current.MainPage.DisplayAlert(AppResources.Syncing, AppResources.SyncProblemInFunction.Replace("{Function}", lastSyncText), AppResources.Ok);
                });
            }

            // Reached after success, no connection or a caught error. Resetting the flag on the
            // main thread just before navigation keeps later appearances from starting a second
            // pass while this one is still finishing.
            MainThread.BeginInvokeOnMainThread(async () =>
            {
                syncRunning = false;
                await this.Navigation.PushAsync(new InspectionsDashboard());
            });
        }
        else
        {
            var nextpage = new LoginPage();
            // syncRunning was never set on this path, so when the page reappears after login,
            // OnAppearing starts a fresh sync.
            nextpage.Disappearing += (sender, e) =>
            {
                this.InvalidateMeasure();
            };
            await this.Navigation.PushAsync(nextpage);
            return;
        }
    }
    /// <summary>
    /// Records the text immediately on the calling thread and marshals only the label update to the
    /// main thread, so it can be called from any await continuation.
    /// </summary>
    private void showStatus(string text)
    {
        this.lastSyncText = text;
        MainThread.BeginInvokeOnMainThread(() =>
        {
            syncLabel.Text = text;
        });
    }





    /// <summary>
    /// Returning true marks the hardware back press as handled, so the page cannot be popped while
    /// a sync is shown.
    /// </summary>
    protected override bool OnBackButtonPressed()
    {
        //Disable back
        return true;
    }
}
