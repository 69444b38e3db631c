/*
 * Acts as a modal picker of transit definitions for a worksheet's location. When the list has no
 * items, a background task picks a repository query from the TransitsToShow mode and whether a
 * search query is set. It drops any transit the worksheet already holds, gives each remaining one
 * a status icon and shows the list on the main thread. A new filter query replaces lastSearch,
 * clears the list and reruns that load, while tapping an item stores its TransitDef in
 * SelectedTransitDef and closes the page.
 */
using Albelio.Solrimex.Api;
using Albelio.Solrimex.Mobile.Models;
using Albelio.Solrimex.Mobile.ViewModels;
using AlbelioTranslations;
using System;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Maui.Devices;
using Albelio.Solrimex.Mobile.Repositories;
using Albelio.Solrimex.Mobile.Controls;
using Microsoft.Maui.ApplicationModel;

namespace Albelio.Solrimex.Mobile.Pages;

public partial class SearchOpenTransitsPage
{
	/// <summary>
	/// Starts empty, so the first load uses the location-only queries, or an empty list in All
	/// mode.
	/// </summary>
	private string lastSearch = "";
    public SearchOpenTransitsPage()
	{
		this.InitializeComponent();
        
        // Open is only the default; a caller can change TransitsToShow after construction, because
        // OnAppearing reads it when the page shows.
        this.TransitsToShow = TransitsToShowEnum.Open;

        facilitiesListView.ItemTapped += FacilitiesListView_ItemTapped;
        
        // Each entry pairs a translated title with a database field name; the control's
        // QueryChanged string goes unchanged into the repository queries that take params.
        filterFieldsControl.FilterFields.Add(new FilterField { Title = AppResources.Room, DatabaseField = "Room" });
        filterFieldsControl.FilterFields.Add(new FilterField { Title = AppResources.Floor, DatabaseField = "Floor" });
        filterFieldsControl.FilterFields.Add(new FilterField { Title = AppResources.TransitNumber, DatabaseField = "Reference" });
        filterFieldsControl.FilterFields.Add(new FilterField { Title = AppResources.Comment, DatabaseField = "Comment" });
        filterFieldsControl.FilterFields.Add(new FilterField { Title = AppResources.QRCode, DatabaseField = "Code" });

        filterFieldsControl.QueryChanged += FilterFieldsControl_QueryChanged;
    }

    private void FilterFieldsControl_QueryChanged(object sender, string e)
    {
        lastSearch = e;
        // Clearing ItemsSource is what lets the guard in OnAppearing pass; without it the rerun
        // below would load nothing.
        facilitiesListView.ItemsSource = null;
        this.OnAppearing();
    }

    public WorksheetViewModel Worksheet { get; set; }

    public TransitDef SelectedTransitDef { get; set; }

    public TransitsToShowEnum TransitsToShow { get; set; }

    /// <summary>
    /// Passed only to the All and NotOnPlan search queries; the Open search ignores it and uses
    /// Worksheet.OrderType instead.
    /// </summary>
    public int SearchTransit_Type { get; set; }

    protected override void OnAppearing()
    {
        //If items is empty then search
        if (facilitiesListView.ItemsSource == null)
        {
            // The lookup runs off the UI thread; header.TitleLabel and the final ItemsSource
            // assignment are marshalled back to the main thread.
            Task.Run(async () =>
            {
                if (string.IsNullOrWhiteSpace(lastSearch))
                {
                    // The 250 ms wait happens only when no query is set, both on the first load
                    // and after a query is cleared.
                    await Task.Delay(250);
                }

                var openTransitDefListViewModelList = new System.Collections.Generic.List<OpenTransitDefListViewModel>();
                System.Collections.Generic.List<TransitDef> openTransitsList = null;
                switch (this.TransitsToShow)
                {
                    case TransitsToShowEnum.Open:
                        //only open transits
                        if (string.IsNullOrWhiteSpace(lastSearch))
                        {
                            // Worksheet must be assigned before the page appears, since this and
                            // the other query paths read its LocationCode.
                            openTransitsList = TransitRepository.FindDefOpenByLocation(Worksheet.LocationCode, Worksheet.OrderType);
                        }
                        else
                        {
                            openTransitsList = TransitRepository.FindDefOpenByLocationAndParams(Worksheet.LocationCode, lastSearch, Worksheet.OrderType);
                        }
                        break;
                    case TransitsToShowEnum.All:
                        //All transits
                        MainThread.BeginInvokeOnMainThread(() => header.TitleLabel = AppResources.Advanced);
                        if (string.IsNullOrWhiteSpace(lastSearch))
                        {
                            // With no query, All mode shows an empty list rather than every
                            // transit, so results appear only after a search.
                            openTransitsList = [];
                        }
                        else
                        {
                            openTransitsList = TransitRepository.FindDefByLocationAndParams(Worksheet.LocationCode, lastSearch, SearchTransit_Type);
                        }
                        break;

                    case TransitsToShowEnum.NotOnPlan:
                        //Transits not on plan
                        MainThread.BeginInvokeOnMainThread(() => header.TitleLabel = "Niet op tekening");
                        if (string.IsNullOrWhiteSpace(lastSearch))
                        {
                            openTransitsList = TransitRepository.FindNotOnPlanByLocation(Worksheet.LocationCode);
                        }
                        else
                        {
                            openTransitsList = TransitRepository.FindDefByLocationAndParamsNotOnPlan(Worksheet.LocationCode, lastSearch, SearchTransit_Type);
                        }
                        break;
                }
                
                foreach (TransitDef openTransit in openTransitsList)
                {
                    OpenTransitDefListViewModel listItem = new();
                    listItem.TransitDef = openTransit;

                    // Statuses not listed here leave Icon unset, so such items show without an
                    // icon.
                    switch (openTransit.Status)
                    {
                        case TransitStatus.Init:
                        case TransitStatus.Registration:
                        case TransitStatus.ToAssemble:
                            listItem.Icon = "minus.png";
                            break;
                        case TransitStatus.Assembled:
                            listItem.Icon = "ok.png";
                            break;
                        case TransitStatus.Idle:
                            listItem.Icon = "info.png";
                            break;
                    }

                    //Alleen toevoegen als deze niet al in de lijst staat
                    bool addToViewList = true;

                    // With no worksheet or no worksheet transits every result is added; otherwise
                    // a result whose Code matches any worksheet transit's Transit.Code is skipped,
                    // e.g. a worksheet holding code X hides a found X.
                    if(this.Worksheet != null && this.Worksheet.Transits != null && this.Worksheet.Transits.Count > 0)
                    {
					    addToViewList = !this.Worksheet.Transits.Any(x => x.Transit.Code.Equals(openTransit.Code));
                    }
					
                    if (addToViewList)
                    {
                        openTransitDefListViewModelList.Add(listItem);
                    }
                }

                // The finished list replaces ItemsSource in one step on the main thread, because
                // UI controls must be changed there.
                MainThread.BeginInvokeOnMainThread(() =>
                {
                    this.facilitiesListView.ItemsSource = openTransitDefListViewModelList;
                });
            });
        }
    }

    private void FacilitiesListView_ItemTapped(object sender, Microsoft.Maui.Controls.ItemTappedEventArgs e)
    {
        MainThread.BeginInvokeOnMainThread(() =>
        {
            // The cast holds because ItemsSource is only ever given a list of
            // OpenTransitDefListViewModel.
            var selectedTransitDefListModel = (OpenTransitDefListViewModel)e.Item;

            this.SelectedTransitDef = selectedTransitDefListModel.TransitDef;
            // SelectedTransitDef is set before the modal is popped, so the page that opened it can
            // read the choice once it closes.
            this.Navigation.PopModalAsync(true);
        });
    }

    private void Handle_Clicked(object sender, EventArgs e)
    {
		// Closes without touching SelectedTransitDef, so it keeps its earlier value, null if no
		// item was ever tapped.
		this.Navigation.PopModalAsync(true);
    }
}
