/*
 * Shows a transit's units as a list of tappable rows, one row per unit that has a solution code.
 * Setting Transit rebuilds the list. Tapping a row either opens the matching solution page modally
 * or shows an alert. When that page disappears, the list is rebuilt from the current Transit.
 * ServiceOrder is read when a row is tapped, not when the list is built.
 */
using Albelio.Solrimex.Mobile.Models;
using Albelio.Solrimex.Mobile.ViewModels;
using Albelio.Solrimex.Mobile.Repositories;
using Albelio.Solrimex.Mobile.Pages;
using Albelio.Solrimex.Mobile.Controls;
using AlbelioTranslations;
using System.Diagnostics.CodeAnalysis;

namespace Albelio.Solrimex.Mobile.Views.Transits;

public partial class TransitShowUnitsView : ContentView, IAlbelioTabPage
{

    /// <summary>
    /// Only assigning the Transit property in code runs loadUnits; a binding that sets this
    /// property directly through SetValue does not rebuild the list.
    /// </summary>
    public static readonly BindableProperty TransitProperty =
    BindableProperty.Create(
        nameof(Transit),
        typeof(TransitDefViewModel),
        typeof(TransitShowUnitsView),
        new TransitDefViewModel(), BindingMode.OneWay);

    public TransitShowUnitsView()
    {
            // The binding context is set before the XAML loads so its bindings resolve against
            // this view's own properties, such as Description.
            BindingContext = this;
            InitializeComponent();
    }
    private void loadUnits()
    {
            // Clearing first keeps repeated calls from the setter or from a closed solution page
            // from stacking duplicate rows.
            unitsList.Children.Clear();
            foreach (UnitDef unit in Transit.UnitsDef)
            {
                    // A unit with a null, empty or whitespace solution code gets no row at all.
                    if (!string.IsNullOrWhiteSpace(unit.Solution_Code))
                    {
                            // The lookup happens once while the list is built; a null result is
                            // only reported when the row is tapped.
                            var solution = SolutionRepository.FindSolutionByCode(unit.Solution_Code);
                            UnitItem unitItem = new UnitItem()
                            {
                                Amount = unit.Quantity.ToString(),
                                Code = unit.UnitPriceCode,
                                Description = unit.Unit_description,
                                Status = unit.Status,
                            };
                            unitsList.Children.Add(unitItem);

                            var tapGestureRecognizer = new TapGestureRecognizer();
                            tapGestureRecognizer.Tapped += (s, e) =>
                            {
                                    // An "OVERIG" unit shows its comment in an alert and never
                                    // opens a solution page, even when a solution was found.
                                    if (unit.Unit_Type != "OVERIG")
                                    {
                                            if (solution != null)
                                            {
                                                    SolutionPage page = new SolutionPage() { ServiceOrder = ServiceOrder, Solution = solution, Unit = unit };
                                                    // Rebuilding on close replaces every row and its tap
                                                    // handler with new ones built from the current
                                                    // Transit.
                                                    page.Disappearing += (s, e) =>
                                                    {
                                                            loadUnits();
                                                    };
                                                    // The push is not awaited, so the tap handler
                                                    // returns before the page is shown.
                                                    Navigation.PushModalAsync(page);
                                            }
                                            else
                                            {
                                                    Application.Current.MainPage.DisplayAlert(AppResources.Solution, AppResources.SolutionNotFound, AppResources.Ok);
                                            }
                                    }
                                    else
                                    {
                                                    Application.Current.MainPage.DisplayAlert(AppResources.Unit, unit.Comment, AppResources.Ok);
                                    }
                            };

                            unitItem.GestureRecognizers.Add(tapGestureRecognizer);
                    }
            }
    }

    /// <summary>
    /// Nothing runs when the tab appears; the list only changes through the Transit setter or a
    /// closed solution page.
    /// </summary>
    public void OnAppearing()
    {
            
    }

    public ServiceOrder ServiceOrder
    {
            get; set;
    }

    public TransitDefViewModel Transit
    {
            get => (TransitDefViewModel)GetValue(TransitProperty);
            set
            {
                    SetValue(TransitProperty, value);
                    // The rebuild comes after SetValue so loadUnits reads the new Transit.
                    loadUnits();
            }
    }

    public string Description
    {
            get => (string)GetValue(DescriptionLabelProperty);
            set => SetValue(DescriptionLabelProperty, value);
    }
    /// <summary>
    /// The label text defaults to the translated Units resource until Description is set.
    /// </summary>
    public static readonly BindableProperty DescriptionLabelProperty =
        BindableProperty.Create(nameof(Description), typeof(string), typeof(TransitShowUnitsView),AppResources.Units);
}
