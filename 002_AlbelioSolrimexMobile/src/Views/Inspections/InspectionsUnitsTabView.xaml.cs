/*
 * Shows a transit's units as tappable rows and opens a modal step page for a tapped unit. Setting
 * TransitDefViewModel fills the row list once. Each row's tap handler shares the showUnitStepsPage
 * field, so only one step page is open at a time, and that page's Disappearing event clears the
 * field again.
 */
using Albelio.Solrimex.Mobile.Common;
using Albelio.Solrimex.Mobile.Controls;
using Albelio.Solrimex.Mobile.Models;
using Albelio.Solrimex.Mobile.Pages;
using Albelio.Solrimex.Mobile.Services;
using Albelio.Solrimex.Mobile.ViewModels;
using Albelio.Solrimex.Mobile.Views.Transits;
using Microsoft.Maui.Devices;

namespace Albelio.Solrimex.Mobile.Views.Inspections;

public partial class InspectionsUnitsTabView : ContentView, IAlbelioPaginationPage
{
    public static readonly BindableProperty TransitProperty =
        BindableProperty.Create(
            nameof(TransitDefViewModel),
            typeof(TransitDefViewModel),
            typeof(InspectionsUnitsTabView),
            new TransitDefViewModel(),
            BindingMode.TwoWay);

    /// <summary>
    /// Holds the open step page, or null when none is shown; each tap checks it before opening one.
    /// </summary>
    private ShowUnitStepsPage? showUnitStepsPage = null;

    public InspectionsUnitsTabView()
    {
        // Set before InitializeComponent so the XAML bindings resolve against this view's own
        // properties.
        BindingContext = this;
        InitializeComponent();
    }

    public event EventHandler? toNextPage;

    /// <summary>
    /// Always true, so the pager never blocks moving forward from this tab; IsValidForPrefPage does
    /// the same for moving back.
    /// </summary>
    public bool IsValidForNextPage()
    {
        return true;
    }

    public void OnAppearing()
    {

    }

    public bool IsValidForPrefPage()
    {
        return true;
    }

    public TransitDefViewModel TransitDefViewModel
    {
        get => (TransitDefViewModel)GetValue(TransitProperty);
        set
        {
            SetValue(TransitProperty, value);
            // Rows are built only while the list is empty, so later assignments keep the rows from
            // the first one.
            loadUnits();
        }
    }

    // load the units in the unit list view
    private void loadUnits()
    {
        if (unitsList.Children.Count == 0)
        {
            unitsList.Children.Clear();
            foreach (var unit in TransitDefViewModel.UnitsDef)
            {
                // Units with a blank or whitespace Solution_Code get no row.
                if (!string.IsNullOrWhiteSpace(unit.Solution_Code))
                {
                    var unitItem = new UnitItem
                    {
                        Amount = unit.Quantity.ToString(),
                        Code = unit.UnitPriceCode,
                        Description = unit.Unit_description,
                        Status = unit.Status,
                    };

                    unitsList.Children.Add(unitItem);

                    var tabGesture = new TapGestureRecognizer();

                    tabGesture.Tapped += (sender, e) =>
                    {
                        // A second tap while the page is open finds the field set and does
                        // nothing, so a double tap pushes one page.
                        if (showUnitStepsPage == null)
                        {
                            showUnitStepsPage = new ShowUnitStepsPage();
                            showUnitStepsPage.UnitItem = unitItem;
                            showUnitStepsPage.UnitDef = unit;
                            showUnitStepsPage.Disappearing += (l, k) =>
                            {
                                // Clearing the field lets the next tap open a fresh page.
                                showUnitStepsPage = null;
                            };
                            this.Navigation.PushModalAsync(showUnitStepsPage, true);
                        }
                    };

                    unitItem.GestureRecognizers.Add(tabGesture);
                }
            }
        }
    }

}
