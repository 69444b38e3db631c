/*
 * Hosts a survey dashboard view and a locations view in the same grid cell and registers both as
 * tabs on albelioTabBar. The survey view starts visible and the locations view hidden. Each time
 * the page appears, the caller-supplied WizardDate is passed to the survey view. The back button
 * is consumed.
 */
#region

using Albelio.Solrimex.Api;
using Albelio.Solrimex.Mobile.Common;
using Albelio.Solrimex.Mobile.Controls;
using Albelio.Solrimex.Mobile.Views.Inspections;
using Albelio.Solrimex.Mobile.Views.Survey;
using AlbelioTranslations;
using Microsoft.Maui.Controls;

#endregion 

namespace Albelio.Solrimex.Mobile.Pages.Survey;

/// <summary>
/// Survey dashboard with inspection and location interface. Contains 2 clickable tabs.
/// </summary>
public partial class SurveyDashboardPage
{
    private bool wizardsChecked;
    private readonly SurveyDashboardView surveyDashboardView;
    private readonly LocationsTabView locationsTabView = new LocationsTabView();

    /// <summary>
    /// Construct the page.
    /// </summary>
    public SurveyDashboardPage()
    {
        InitializeComponent();

        surveyDashboardView = new SurveyDashboardView();
        surveyDashboardView.IsVisible = true;
        // Both views go in row 2, column 0, so they overlap and only visibility decides which one
        // is seen.
        Grid.SetRow(surveyDashboardView, 2);
        Grid.SetColumn(surveyDashboardView, 0);
        grid.Children.Add(surveyDashboardView);

        locationsTabView.LocationSyncCommand = "sync_location_button";
        locationsTabView.IsVisible = false;
        Grid.SetRow(locationsTabView, 2);
        Grid.SetColumn(locationsTabView, 0);
        grid.Children.Add(locationsTabView);


        albelioTabBar.AddTab(new AlbelioTab
        {
            Text = AppResources.Survey,
            View = surveyDashboardView
        });
        albelioTabBar.AddTab(new AlbelioTab
        {
            Text = AppResources.Locations,
            View = locationsTabView
        });
    }

    /// <summary>
    /// Only read in OnAppearing, so a change made while the page is shown reaches the survey view
    /// on the next appearance.
    /// </summary>
    public ApiWizardDate WizardDate { get; set; }

    protected override void OnAppearing()
    {
        surveyDashboardView.WizardDate = WizardDate;
        albelioTabBar.OnAppearing();
        base.OnAppearing();
    }

    /// <summary>
    /// Returning true marks the press as handled, so the hardware back button does not navigate
    /// away.
    /// </summary>
    protected override bool OnBackButtonPressed()
    {
        // not supported, user shouldn't be able to go back from this page
        return true;
    }
}
