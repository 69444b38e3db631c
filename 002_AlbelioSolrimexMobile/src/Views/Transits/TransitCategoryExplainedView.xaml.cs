/*
 * Shows a transit's fire retardancy factor, construction category and construction as caption and
 * value label pairs in stepsLayout, built on the first OnAppearing call. Transit must be assigned
 * before that call. Both paging checks return true, so navigation in either direction is never
 * blocked.
 */
using Albelio.Solrimex.Mobile.Controls;
using Albelio.Solrimex.Mobile.ViewModels;

namespace Albelio.Solrimex.Mobile.Views.Transits;

public partial class TransitCategoryExplainedView : ContentView, IAlbelioTabPage, IAlbelioPaginationPage
{
    public TransitCategoryExplainedView()
    {
        InitializeComponent();
    }

    public WorksheetViewModel Worksheet { get; set; }

    public TransitInputViewModel Transit { get; set; }
    /// <summary>
    /// Guards OnAppearing so the labels are added only once; without it, each later appearance
    /// would append another set of six labels.
    /// </summary>
    bool isAppeared = false;

    public event EventHandler toNextPage;

    public void OnAppearing()
    {
        if (isAppeared)
            return;

        isAppeared = true;

        // Each pair is a bold, start-aligned caption followed by its end-aligned value read from
        // Transit.Transit, so a Transit that is still null here throws.
        stepsLayout.Children.Add(new Label() { Text = AlbelioTranslations.AppResources.FireRetardancy, HorizontalTextAlignment = TextAlignment.Start, FontAttributes = FontAttributes.Bold });
        stepsLayout.Children.Add(new Label() { Text = Transit.Transit.Fire_Retardancy_Factor, HorizontalTextAlignment = TextAlignment.End });
        stepsLayout.Children.Add(new Label() { Text = AlbelioTranslations.AppResources.ConstructionCategory, HorizontalTextAlignment = TextAlignment.Start, FontAttributes = FontAttributes.Bold });
        stepsLayout.Children.Add(new Label() { Text = Transit.Transit.Construction_Category, HorizontalTextAlignment = TextAlignment.End });
        stepsLayout.Children.Add(new Label() { Text = AlbelioTranslations.AppResources.Construction, HorizontalTextAlignment = TextAlignment.Start, FontAttributes = FontAttributes.Bold });
        stepsLayout.Children.Add(new Label() { Text = Transit.Transit.Construction, HorizontalTextAlignment = TextAlignment.End });
    }

    public bool IsValidForNextPage()
    {
        return true;
    }

    public bool IsValidForPrefPage()
    {
        return true;
    }
}
