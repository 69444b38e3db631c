/*
 * A modal page for editing one unit of a transit: it lets the user pick the unit's status and
 * confirm or remove the unit. On first appearance it loads the status options and preselects the
 * one matching the unit's current status. Picking an option writes its code back to the unit.
 * Confirming adds the unit to the transit's list. Cancelling, or pressing back, asks first and
 * then removes the unit from the repository and the list. Unit and Transit must be set before the
 * page is used.
 */
using Albelio.Solrimex.MobileMaui;
using Albelio.Solrimex.Mobile.Common;
using Albelio.Solrimex.Mobile.Models;
using Albelio.Solrimex.Mobile.Repositories;
using Albelio.Solrimex.Mobile.ViewModels;
using System;

namespace Albelio.Solrimex.Mobile.Pages;

public partial class NewUnitHelpPage : ContentPage
{
    List<Option> unitStatusOptions;

    public NewUnitHelpPage()
    {
        // Bindings in the XAML resolve against this page's own bindable properties.
        BindingContext = this;

        InitializeComponent();
    }

    protected override void OnAppearing()
    {

        // Options are loaded once per page instance, so later appearances reuse the same list.
        if(unitStatusOptions == null)
        {
            unitStatusOptions = OptionRepository.FindByType("UNITSTATUS")
                .FindAll(x => x.Kind == "APP").FindAll(x => x.Code.Equals("N")
                || x.Code.Equals("M") || x.Code.Equals("R"));

            // Assigning through the setter also preselects the option whose code equals the unit's
            // status.
            PickerItemSource = unitStatusOptions.Cast<object>().ToList();
        }
    }

    public static readonly BindableProperty UnitProperty =
        BindableProperty.Create(nameof(Unit), typeof(UnitInput), typeof(NewUnitHelpPage), new UnitInput(), BindingMode.OneWay);

    public UnitInput Unit
    {
        get { return (UnitInput)GetValue(UnitProperty); }
        set {
            SetValue(UnitProperty, value);
            
            if (value != null)
            {
                // If the description is blank, the label keeps its XAML text.
                if (!string.IsNullOrWhiteSpace(value.Unit_of_Measure_Description))
                {
                    this.amountLabel.Text = AlbelioTranslations.AppResources.AmountWithUnitOfMeasure
                        .Replace("{UnitOfMeasure}", value.Unit_of_Measure_Description?.ToLower());
                }
            }
        }
    }

    /// <summary>
    /// Until the options load, the picker shows these three resource strings, not Option objects.
    /// </summary>
    public static readonly BindableProperty PickerItemSourceProperty = BindableProperty.Create(nameof(PickerItemSource), typeof(List<object>), typeof(NewUnitHelpPage),
        new List<object> { AlbelioTranslations.AppResources.Option1, AlbelioTranslations.AppResources.Option2, AlbelioTranslations.AppResources.Option3}, BindingMode.OneWay);

    public List<object> PickerItemSource
    {
        get { return (List<object>)GetValue(PickerItemSourceProperty); }
        set { 
            SetValue(PickerItemSourceProperty, value);
            if(Unit != null && value != null)
            {
                var myOptions = value.Cast<Option>().ToList();
                // Find returns null when no code matches, and the selected setter ignores null, so
                // the old selection stays.
                this.PickerItemSourceSelected = myOptions.Find(x => x.Code == Unit.Status);
            }
        }
    }

    public static readonly BindableProperty PickerItemSourceSelectedProperty =
        BindableProperty.Create(nameof(PickerItemSourceSelected), typeof(object), typeof(NewUnitHelpPage), new object(), BindingMode.OneWay);

    public object PickerItemSourceSelected
    {
        get { return GetValue(PickerItemSourceSelectedProperty); }
        set { 
            if (value != null)
            {
                SetValue(PickerItemSourceSelectedProperty, value);
            }
            
        }
    }

    private void Handle_Clicked(object sender, EventArgs e)
    {
        // The Contains check keeps a unit that is edited again from being added twice.
        if(!this.Transit.UnitsInputs.Contains(this.Unit))
        {
            this.Transit.UnitsInputs.Add(this.Unit);
        }
        this.Navigation.PopModalAsync();
    }

    private async void cancel_Clicked(object sender, EventArgs e)
    {
        await cancel();
    }

    private async Task cancel()
    {
        if (await App.Current.MainPage.DisplayAlert(AlbelioTranslations.AppResources.Remove, AlbelioTranslations.AppResources.RemoveUnitQuestion,
            AlbelioTranslations.AppResources.Yes, AlbelioTranslations.AppResources.No))
        {
            // A unit that was never added is not removed; the page only closes.
            if (this.Transit.UnitsInputs.Contains(this.Unit))
            {
                UnitRepository.RemoveInput(this.Unit);
                this.Transit.UnitsInputs.Remove(this.Unit);
            }
            await this.Navigation.PopModalAsync();
        }
    }

    protected override bool OnBackButtonPressed()
    {
        cancel();
        // Returning true stops the default back navigation, so only the dialog's answer closes the
        // page.
        return true;
    }

    public TransitInputViewModel Transit { get; set; }
    private void Handle_SelectedIndexChanged(object sender, EventArgs e)
    {
        // The type check skips the default string items, which carry no code.
        if(this.picker != null && this.picker.SelectedItem != null && this.picker.SelectedItem.GetType() == typeof(Option))

        {
            var code = ((Option)this.picker.SelectedItem).Code;

            Unit.Status = code;
        }
    }
    
}
