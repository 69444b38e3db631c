/*
 * Lists the transit's addition ("TOESLAG") unit lines as AdditionItem controls and lets the user
 * delete a line or change its status through an action sheet. The view binds to itself, and its
 * Transit and WorksheetViewModel properties supply the data. OnAppearing loads the status choices
 * once and then rebuilds the list. The add button opens a modal UnitSearchPage on the same
 * Transit, and the list is rebuilt when that page disappears. Moving to the next page needs at
 * least one unit input.
 */
using CommunityToolkit.Mvvm.Messaging;
using Albelio.Solrimex.Mobile.Controls;
using Albelio.Solrimex.Mobile.Models;
using Albelio.Solrimex.Mobile.Pages;
using Albelio.Solrimex.Mobile.Repositories;
using Albelio.Solrimex.Mobile.ViewModels;
using Microsoft.Maui.Controls.Shapes;

namespace Albelio.Solrimex.Mobile.Views.Transits;
using Api = Albelio.Solrimex.Api;

public partial class TransitWizardAdditionsPage : ContentView, IAlbelioPaginationPage, IAlbelioTabPage
{
    /// <summary>
    /// The default value is one TransitInputViewModel instance shared by every page that never sets
    /// Transit.
    /// </summary>
    public static readonly BindableProperty TransitProperty = BindableProperty.Create(nameof(Transit), typeof(TransitInputViewModel), typeof(TransitWizardAdditionsPage), defaultValue: new TransitInputViewModel(), defaultBindingMode: BindingMode.TwoWay);

    public static readonly BindableProperty ShowButtonsProperty = BindableProperty.Create(nameof(ShowButtons), typeof(bool), typeof(TransitWizardAdditionsPage), defaultValue: true, defaultBindingMode: BindingMode.TwoWay);

    /// <summary>
    /// Filled on the first OnAppearing; each item's Pressed handler reads it to build and match the
    /// action sheet buttons.
    /// </summary>
    private List<Option> unitStatusOptions;

    public TransitWizardAdditionsPage()
    {

        // Set before InitializeComponent so the XAML bindings resolve against this view's own
        // properties.
        BindingContext = this;

        InitializeComponent();
    }

    public event EventHandler toNextPage;

    public bool IsValidForNextPage()
    {
        // Counts every unit input, including ones loadUnits hides.
        return (Transit.UnitsInputs.Count > 0);
    }
    public bool IsValidForPrefPage()
    {
        return true;
    }

    public void OnAppearing()
    {
        if (unitStatusOptions == null)
        {
            // Keeps UNITSTATUS options of kind APP with code N, M or R. Their textvalue becomes a
            // button label and their Code the status that is set.
            unitStatusOptions = OptionRepository.FindByType("UNITSTATUS").FindAll(x => x.Kind == "APP").FindAll(x => x.Code.Equals("N") || x.Code.Equals("M") || x.Code.Equals("R")).ToList();
        }
        loadUnits();
    }

    public TransitInputViewModel Transit
    {
        get => (TransitInputViewModel)GetValue(TransitProperty);
        set => SetValue(TransitProperty, value);
    }

    public bool ShowButtons
    {
        get => (bool)GetValue(ShowButtonsProperty);
        set => SetValue(ShowButtonsProperty, value);
    }

    public WorksheetViewModel WorksheetViewModel { get; set; }

    private void loadUnits()
    {
        // The list is rebuilt from scratch on each call, so every item and handler comes from the
        // current inputs.
        unitsList.Children.Clear();
        // Shows lines whose status is not V, whose Unit_Type contains TOESLAG and whose comment is
        // blank. A line set to V therefore vanishes on the next rebuild.
        foreach (var unit in Transit.UnitsInputs.FindAll(x => x.Status != "V" && x.Unit_Type.Contains("TOESLAG") && string.IsNullOrWhiteSpace(x.Comment)).ToList())
        {
            AdditionItem item = new AdditionItem();

            item.Amount = unit.Quantity.ToString();
            item.Code = unit.UnitPriceCode;
            item.Description = unit.Unit_description;

            item.Status = unit.Status;

            unitsList.Children.Add(item);

            item.Pressed += async (sender, e) =>
            {
                // Returns the tapped button's text, or null when the sheet is dismissed.
                string action = await Application.Current.MainPage.DisplayActionSheet("Maak een keuze", "Annuleren", "Verwijderen", unitStatusOptions.Select(x => x.textvalue).ToArray());

                switch (action)
                {
                    case null:
                    case "Annuleren":
                        return;
                    case "Verwijderen":
                        // A line with UnitDefLine 0 exists only on this device and is removed
                        // outright, also from the local database; a line from the server is kept,
                        // flagged changed and given status V so the delete can be sent on.
                        if (unit.UnitDefLine == 0)
                        {
                            try
                            {
                                Transit.UnitsInputs.Remove(unit);
                                UnitRepository.RemoveInput(unit);
                            }
                            catch { }

                        }
                        else
                        {
                            // Only Original moves to Updated, so a line already marked otherwise
                            // keeps its record status.
                            if (unit.RecordStatus == Api.LocalRecordStatus.Original) unit.RecordStatus = Api.LocalRecordStatus.Updated;
                            unit.Status = "V";
                        }
                        loadUnits();
                        break;
                    default:
                        // Matches by display text; with no match the unit is left unchanged but
                        // the list is still rebuilt.
                        Option o = unitStatusOptions.Find(x => x.textvalue == action);
                        if (o != null)
                        {
                            if (unit.RecordStatus == Api.LocalRecordStatus.Original) unit.RecordStatus = Api.LocalRecordStatus.Updated;
                            unit.Status = o.Code;
                        }
                        break;
                }
                loadUnits();

            };
        }
    }


    /// <summary>
    /// Non-null while the search page is open, so repeated taps cannot open a second one.
    /// </summary>
    UnitSearchPage searchPage;
    private void Handle_Clicked(object sender, EventArgs e)
    {
        if (searchPage != null) return;

        searchPage = new UnitSearchPage { WorksheetViewModel = this.WorksheetViewModel, TransitInputViewModel = this.Transit };

        searchPage.Disappearing += (l, k) =>
        {
            // Clearing the field lets the button open a new search page, and the reload shows any
            // units added there.
            searchPage = null;
            loadUnits();
        };

        // Pushed without animation and not awaited.
        Navigation.PushModalAsync(searchPage, false);
    }
}
