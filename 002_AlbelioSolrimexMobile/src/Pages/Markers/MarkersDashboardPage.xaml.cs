/*
 * Sets up a dashboard with a single worksheet tab limited to marker transits. The tab is placed in
 * row 2, column 0 of the page grid and registered with the tab bar, and the tab bar is refreshed
 * each time the page appears.
 */
using AlbelioTranslations;
using Albelio.Solrimex.Mobile.Common;
using Albelio.Solrimex.Mobile.Controls;
using Albelio.Solrimex.Mobile.Models;
using Albelio.Solrimex.Mobile.Services;
using Albelio.Solrimex.Mobile.Views.Dashboard;
using Albelio.Solrimex.Mobile.Views.Inspections;

namespace Albelio.Solrimex.Mobile.Pages.Markers;

public partial class MarkersDashboardPage : ContentPage
{
    OpenWorksheetsTabView openWorkSheetTab = new OpenWorksheetsTabView();
    LocationsTabView locationsTabView = new LocationsTabView();

    public MarkersDashboardPage()
    {
        InitializeComponent();
        openWorkSheetTab.TransitsOnWorksheetType = TransitsOnWorksheetType.Marker;

        openWorkSheetTab.IsVisible = true;
        Grid.SetRow(openWorkSheetTab, 2);
        Grid.SetColumn(openWorkSheetTab, 0);
        grid.Children.Add(openWorkSheetTab);

        albelioTabBar.AddTab(new AlbelioTab { Text = AppResources.Worksheet, View = openWorkSheetTab });
    }

    protected override void OnAppearing()
    {
        albelioTabBar.OnAppearing();
    }

    protected override bool OnBackButtonPressed()
    {
        // Returning true consumes the hardware back button, so the user cannot leave the dashboard
        // this way.
        return true;
    }
}
