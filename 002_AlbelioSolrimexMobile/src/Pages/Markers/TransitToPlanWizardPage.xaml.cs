/*
 * Runs a modal wizard that places a transit on a floor plan and saves its position. On first
 * appearance a background task builds the wizard pages: an info view always, and a location view
 * only when the worksheet's location has plans. The pages are queued and then attached to the grid
 * and pagination bar on the main thread. Saving, whether from the save button or the back button,
 * requires a marker with a plan and an X position. It writes the marker position into the first
 * matching transit definition, broadcasts the worksheet for saving, and closes the page.
 */
using Albelio.Solrimex.Api;
using AlbelioTranslations;
using Albelio.Solrimex.Mobile.Controls;
using Albelio.Solrimex.Mobile.Models;
using Albelio.Solrimex.Mobile.Repositories;
using Albelio.Solrimex.Mobile.ViewModels;
using Albelio.Solrimex.Mobile.Views.Markers;
using Albelio.Solrimex.Mobile.Views.Transits;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Albelio.Solrimex.Mobile.Pages.Markers;

public partial class TransitToPlanWizardPage : ContentPage
{
    bool isAppeared;
    public TransitToPlanWizardPage()
    {
        InitializeComponent();
        // Set before any tabs exist, because the pages are added asynchronously in OnAppearing.
        paginationBarBar.SkipLastPageCheck = true;
        paginationBarBar.OnClosePressed += async (object? sender, object e) =>
        {
            // Only a "Yes" answer raises OnClosing and pops the modal; "No" leaves the wizard
            // open.
            if (await DisplayAlert(AppResources.Close, AppResources.SureToGoBack, AppResources.Yes, AppResources.No))
            {
                OnClosing?.Invoke(this, new EventArgs());
                await Navigation.PopModalAsync();
            }
        };
    }

    private void saveAndAddTransit()
    {
        // Nothing is saved when the worksheet has a number and its status is anything other than
        // Afgemeld_bij_magazijnmeester.
        if (!string.IsNullOrWhiteSpace(WorksheetViewModel.Worksheet.No) && WorksheetViewModel.Worksheet.Transmission_Status != Transmission_Status.Afgemeld_bij_magazijnmeester)
        {
            return;
        }
        // An XPosition of 0 or less counts as no placement.
        if (!string.IsNullOrEmpty(TransitInputViewModel.Transit.Code) && TransitInputViewModel.Marker!=null && TransitInputViewModel.Marker.XPosition>0)
        {
            if (!WorksheetViewModel.Transits.Contains(TransitInputViewModel))
            {
                WorksheetViewModel.Transits.Add(TransitInputViewModel);
            }
            List<TransitDef> transitDefs = TransitRepository.FindDefByCode(TransitInputViewModel.Transit.Code);
            // Only the first definition with this code is updated; any others are left as they
            // are.
            if (transitDefs.Count>0)
            {
                TransitDef transitDef = transitDefs.FirstOrDefault();
                transitDef.Floor_plan = TransitInputViewModel.Marker.Plan_Id.ToString();
                transitDef.x_plan = TransitInputViewModel.Marker.XPosition;
                transitDef.y_plan = TransitInputViewModel.Marker.YPosition;
                TransitRepository.UpdateDef(transitDef);
            }
            if (TransitInputViewModel.Transit.RecordStatus == LocalRecordStatus.NotSaved)
            {
                TransitInputViewModel.Transit.RecordStatus = LocalRecordStatus.New;
            }
            // Subscribers to "worksheet_ready_for_save" receive the whole worksheet view model.
            MessagingCenter.Send(Application.Current, "worksheet_ready_for_save", WorksheetViewModel);
        }
    }

    public event EventHandler OnClosing;

    public WorksheetViewModel WorksheetViewModel { get; set; }
    public TransitInputViewModel TransitInputViewModel { get; set; }


    protected override void OnAppearing()
    {
        // Pages are built once; on later appearances only the pagination bar is refreshed.
        if (!isAppeared)
        {
            if (!string.IsNullOrWhiteSpace(WorksheetViewModel.Worksheet.No) || WorksheetViewModel.Worksheet.Transmission_Status == Transmission_Status.Afgemeld_bij_magazijnmeester)
            {
                saveButton.Text = AppResources.Close;
            }
            isAppeared = true;
            _ = Task.Run(() =>
            {
                try
                {
                    TransitSmallInfoView transitSmallInfoView = new TransitSmallInfoView();
                    transitSmallInfoView.WorksheetViewModel = WorksheetViewModel;
                    transitSmallInfoView.TransitInputViewModel = TransitInputViewModel;
                    addViewtoGrid(transitSmallInfoView);
                    
                    List<Plan> Plans = LocationComponentRepository.FindPlansBySl(WorksheetViewModel.LocationCode);
                    TransitWizardLocationPageView? locationPage = null;
                    // With no plans for the location code, the wizard holds just the info view.
                    if (Plans.Count>0)
                    {
                        locationPage = new TransitWizardLocationPageView();
                        locationPage.WorksheetViewModel = WorksheetViewModel;
                        locationPage.TransitInputViewModel = TransitInputViewModel;
                        addViewtoGrid(locationPage);
                    }                    
                    // Grid and label changes must run on the main thread, so the queued pages are
                    // attached here and not inside Task.Run.
                    MainThread.BeginInvokeOnMainThread(() =>
                    {
                        addPagesToGrid();
                        loadingLabel.IsVisible = false;
                        paginationBarBar.OnAppearing();
                    });
                }
                catch (Exception)
                {
                }
            });
        }
        else
        {
            paginationBarBar.OnAppearing();
        }

    }
    int parseStringToint(string s)
    {
        // Blank or unparsable text gives 0, for example "12a" returns 0.
        int result = 0;
        if (!string.IsNullOrWhiteSpace(s))
        {
            int.TryParse(s, out result);
        }
        return result;
    }
    /// <summary>
    /// Filled on the background thread and read once on the main thread, so tab order follows queue
    /// order: info view first, then location view.
    /// </summary>
    List<IAlbelioPaginationPage> viewsToBeAdd = new List<IAlbelioPaginationPage>();
    void addViewtoGrid(IAlbelioPaginationPage page)
    {
        viewsToBeAdd.Add(page);
    }
    void addPagesToGrid()
    {
        foreach (IAlbelioPaginationPage page in viewsToBeAdd)
        {            
            ((View)page).IsVisible = false;
            Grid.SetRow((View)page, 3);
            grid.Children.Add((View)page);
            paginationBarBar.AddTab(new AlbelioPagination { View = page });            
        }
    }
    private void saveButton_Clicked(object sender, EventArgs e)
    {
        saveTransit();
    }

    void saveTransit()
    {
        paginationBarBar.SelectedPage.View.IsValidForNextPage();

        // The status moves to New before the marker check, so it stays New even when the alert
        // stops the save.
        if (TransitInputViewModel.Transit.RecordStatus == LocalRecordStatus.NotSaved)
        {
            TransitInputViewModel.Transit.RecordStatus = LocalRecordStatus.New;
        }
        // Plan_Id 0 or XPosition 0 means the transit has not been placed on a plan.
        if (TransitInputViewModel.Marker == null || TransitInputViewModel.Marker.Plan_Id == 0 || TransitInputViewModel.Marker.XPosition == 0)
        {
            DisplayAlert(AppResources.FillAllFields, AppResources.AddMarker, AppResources.Ok);
            return;
        }
        saveAndAddTransit();
        // Unlike the close button, this path pops first and raises OnClosing afterwards.
        Navigation.PopModalAsync();
        OnClosing?.Invoke(this, new EventArgs());
    }

    protected override bool OnBackButtonPressed()
    {
        saveTransit();
        // Returning true stops the default back navigation. saveTransit closes the page itself, or
        // keeps it open with an alert when no marker is placed.
        return true;
    }
}
