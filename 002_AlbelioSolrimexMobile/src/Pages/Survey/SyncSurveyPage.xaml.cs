/*
 * Syncs survey data when the page appears, then pushes the survey dashboard. OnAppearing checks
 * connectivity and fetches wizard dates if none were given. It then either refreshes one requested
 * service location or runs a full refresh of options, texts, solutions, inspection categories and
 * every manually added location. Every progress message goes through showStatus, which updates the
 * label and records the message in lastSyncText, so a failure can be reported with the last step
 * reached.
 */
using Albelio.Solrimex.Api;
using Albelio.Solrimex.Mobile.Api;
using Albelio.Solrimex.Mobile.Common;
using Albelio.Solrimex.Mobile.DB;
using Albelio.Solrimex.Mobile.Helpers;
using Albelio.Solrimex.Mobile.Models;
using Albelio.Solrimex.Mobile.Repositories;
using Albelio.Solrimex.Mobile.Services;
using AlbelioTranslations;
using Microsoft.Maui.ApplicationModel;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Albelio.Solrimex.Mobile.Pages.Survey;

public partial class SyncSurveyPage : ContentPage
{
    /// <summary>
    /// When set, only this location is synced on the next appearance; it is cleared afterwards.
    /// </summary>
    public ApiServiceLocation ApiServiceLocationToSync { get; set; }
    public bool Force { get; set; }
    /// <summary>
    /// If null on appearance, it is filled with the first survey wizard date returned. It is then
    /// handed to the dashboard.
    /// </summary>
    public ApiWizardDate WizardDate { get; set; }
    /// <summary>
    /// Set for the duration of one OnAppearing run so that a repeated appearance does not start a
    /// second, overlapping sync.
    /// </summary>
    private bool syncRunning = false;

    public SyncSurveyPage()
    {
        InitializeComponent();
    }

    /// <summary>
    /// The most recent status message, used in the error log and the alert to identify the step
    /// that failed.
    /// </summary>
    String lastSyncText = "";

    protected async override void OnAppearing()
    {
        if (syncRunning) return;

        syncRunning = true;
        showStatus(AppResources.Syncing);

        try
        {
            await Task.Delay(500);
            showStatus(AppResources.Connecting);

            if (await ApiClient.IsConnectionAvailable())
            {
                if (WizardDate == null)
                {
                    var data = await UnitWizardItemService.Survey();

                    if (data != null)
                    {
                        // FirstOrDefault yields null for an empty result, so the dashboard would
                        // then receive no wizard date.
                        WizardDate = data.FirstOrDefault();
                        await SyncHelper.SyncWizards((obj) =>
                        {
                            showStatus(obj);
                        }, data);
                    }

                }

                // A requested location switches the page into single-location mode; the general
                // options, texts, solutions and categories are not refreshed in this branch.
                if (ApiServiceLocationToSync != null)
                {
                    showStatus(AppResources.SyncLocation.Replace("{Location}", ApiServiceLocationToSync.No));

                    var apiServiceLocationFull = await ServiceLocationService.Full(ApiServiceLocationToSync.No);

                    if (apiServiceLocationFull != null)
                    {
                        List<ServiceLocation> list = new List<ServiceLocation>()
                            { MapperInstance.Instance.Mapper.Map<Models.ServiceLocation>(apiServiceLocationFull.ServiceLocation) };

                        // Flagging the location as manually added makes the full sync below, which
                        // filters on ManuelAdded, pick it up again later.
                        list.ForEach(x => x.ManuelAdded = true);
                        // Merging matches rows on Key, so an existing copy of the location is
                        // merged rather than duplicated.
                        DBModelMerger<ServiceLocation>.Merge(list, nameof(ServiceLocation.Key));

                        SyncHelper.SyncListOfTransitDefFull(apiServiceLocationFull.Transits, (text) =>
                        {
                            showStatus(text);
                        }, apiServiceLocationFull.ServiceLocation.No);

                        await SyncHelper.SyncLocationComponents((text) =>
                        {
                            showStatus(text);
                        }, apiServiceLocationFull);

                        DBModelMerger<TransitIndication>.Merge(MapperInstance.Instance.Mapper.Map<List<TransitIndication>>(apiServiceLocationFull.TransitIndications).ToList(), nameof(TransitIndication.Key));
                        DBModelMerger<ExtraFieldsLogbook>.Merge(MapperInstance.Instance.Mapper.Map<List<ExtraFieldsLogbook>>(apiServiceLocationFull.ExtraFieldsLogbook).ToList(), nameof(ExtraFieldsLogbook.Key));

                    }

                    // Cleared so the next appearance runs the full sync instead of repeating this
                    // one location.
                    ApiServiceLocationToSync = null;

                }
                else
                {
                    //Options
                    await SyncHelper.SyncOptions((text) => { showStatus(text); });

                    //Text
                    await SyncHelper.SyncText((obj) =>
                    {
                        showStatus(obj);
                    });

                    //Solution
                    await SyncHelper.SyncSolutions((obj) =>
                    {
                        showStatus(obj);
                    });

                    //Inspection Category
                    await SyncHelper.SyncInspectionCategories((obj) =>
                    {
                        showStatus(obj);
                    });

                    var loadingSolution = SolutionRepository.FindSolutionByCode("LOADING");

                    //Service locations
                    var serviceLocationList = ServiceLocationRepository.All().FindAll(x => x.ManuelAdded == true);

                    // Each location is fetched separately. A null response skips only that
                    // location's merge, and the loop continues with the next.
                    foreach (var location in serviceLocationList)
                    {
                        showStatus(AppResources.SyncLocation.Replace("{Location}", location.No));

                        var apiServiceLocationFull = await ServiceLocationService.Full(location.No);

                        if (apiServiceLocationFull != null)
                        {

                            showStatus(AppResources.ProcessLocation.Replace("{Location}", location.No));

                            List<ServiceLocation> list = new List<ServiceLocation>()
                                { MapperInstance.Instance.Mapper.Map<Models.ServiceLocation>(apiServiceLocationFull.ServiceLocation) };

                            list.ForEach(x => x.ManuelAdded = true);
                            DBModelMerger<ServiceLocation>.Merge(list, nameof(ServiceLocation.Key));

                            SyncHelper.SyncListOfTransitDefFull(apiServiceLocationFull.Transits, (text) =>
                            {
                                showStatus(text);
                            }, apiServiceLocationFull.ServiceLocation.No);

                            await SyncHelper.SyncLocationComponents((text) =>
                            {
                                showStatus(text);
                            }, apiServiceLocationFull);

                            DBModelMerger<TransitIndication>.Merge(MapperInstance.Instance.Mapper.Map<List<TransitIndication>>(apiServiceLocationFull.TransitIndications).ToList(), nameof(TransitIndication.Key));
                            DBModelMerger<ExtraFieldsLogbook>.Merge(MapperInstance.Instance.Mapper.Map<List<ExtraFieldsLogbook>>(apiServiceLocationFull.ExtraFieldsLogbook).ToList(), nameof(ExtraFieldsLogbook.Key));

                        }

                    }

                }

            }
            else
            {
                // With no connection nothing is synced, but the code still falls through to the
                // dashboard navigation below.
                MainThread.BeginInvokeOnMainThread(() =>
                {
                    Application.Current.MainPage.DisplayAlert(AppResources.Syncing, AppResources.NoConnection, AppResources.Ok);
                });
            }
        }
        catch (Exception ex)
        {
            // Any exception ends the remaining steps; data merged before the failure stays in the
            // database.
            ErrorService.Add("syncpage-survey", lastSyncText + " -- " + ex.ToString());

            MainThread.BeginInvokeOnMainThread(() =>
            {
                Application.Current.MainPage.DisplayAlert(AppResources.Syncing, AppResources.SyncProblemInFunction.Replace("{Function}", lastSyncText), AppResources.Ok);

            });
        }

        // Reset before navigating, so returning to this page later starts a new sync run.
        syncRunning = false;

        MainThread.BeginInvokeOnMainThread(() =>
        {
            // Reached after a successful sync, a missing connection and a caught failure alike.
            Navigation.PushAsync(new SurveyDashboardPage { WizardDate = WizardDate });

        });

    }

    /// <summary>
    /// The text is stored at once, while the label update is marshalled to the main thread because
    /// callers report progress from async sync callbacks.
    /// </summary>
    void showStatus(string text)
    {
        lastSyncText = text;

        MainThread.BeginInvokeOnMainThread(() =>
        {
            syncLabel.Text = text;
        });
    }

    /// <summary>
    /// Returning true marks the back press as handled. This unconditionally keeps the user on this
    /// page, including while a sync runs.
    /// </summary>
    protected override bool OnBackButtonPressed()
    {
        return true;
    }
}
