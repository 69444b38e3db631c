/*
 * A modal page for editing a single unit's solution, hosted around an embedded implementationView.
 * Assigning Unit looks up the matching Solution by the unit's code and passes the Transit view
 * model, the unit, the solution and the WorksheetViewModel into that view, so Transit should be
 * set before Unit. The save handler closes the page only when the view reports valid input, marks
 * the unit as locally changed and broadcasts "solution_edit_page_closed". The remove handler asks
 * for confirmation, then deletes or soft-deletes the unit and resets Transit's wizard state when
 * no active wizard units remain.
 */
using Albelio.Solrimex.Api;
using Albelio.Solrimex.Mobile.Models;
using Albelio.Solrimex.Mobile.Repositories;
using Albelio.Solrimex.Mobile.ViewModels;
using AlbelioTranslations;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Dispatching;

namespace Albelio.Solrimex.Mobile.Pages;

public partial class SolutionEditPage : ContentPage
{

    public static readonly BindableProperty UnitProperty = BindableProperty.Create(
   propertyName: "Unit",
    returnType: typeof(UnitInput),
    declaringType: typeof(SolutionEditPage),
    defaultValue: new UnitInput(),
    defaultBindingMode: BindingMode.TwoWay
);

    public static readonly BindableProperty SolutionProperty = BindableProperty.Create(
    propertyName: "Solution",
    returnType: typeof(Solution),
    declaringType: typeof(SolutionEditPage),
    defaultValue: new Solution(),
    defaultBindingMode: BindingMode.TwoWay
);
    public static readonly BindableProperty WorksheetViewModelProperty = BindableProperty.Create(
   propertyName: "WorksheetViewModel",
   returnType: typeof(WorksheetViewModel),
   declaringType: typeof(SolutionEditPage),
   defaultValue: new WorksheetViewModel(),
   defaultBindingMode: BindingMode.TwoWay
);

    public SolutionEditPage()
    {
        // Binding the page to itself lets its XAML bind straight to Unit, Solution and
        // WorksheetViewModel.
        BindingContext = this;

        InitializeComponent();
        implementationView.DisableHelpButton();
    }
    public UnitInput Unit
    {
        get => (UnitInput)GetValue(UnitProperty);
        set
        {
            SetValue(UnitProperty, value);
            // Solution is re-derived from Solution_Code on every assignment, overwriting any
            // Solution set earlier.
            Solution = SolutionRepository.FindSolutionByCode(value.Solution_Code);
            // Hands over whatever Transit holds at this moment, so Transit must already be
            // assigned.
            implementationView.TransitInputViewModel = Transit;
            implementationView.Unit = value;
            implementationView.Solution = this.Solution;
            implementationView.WorksheetViewModel = WorksheetViewModel;
        }
    }

    protected override void OnAppearing()
    {
        // Passes the page's appearing event on to the embedded view.
        implementationView.OnAppearing();
    }

    public TransitInputViewModel Transit { get; set; }

    public Solution Solution
    {
        get => (Solution)GetValue(SolutionProperty);
        set => SetValue(SolutionProperty, value);
    }

    public WorksheetViewModel WorksheetViewModel
    {
        get => (WorksheetViewModel)GetValue(WorksheetViewModelProperty);
        set => SetValue(WorksheetViewModelProperty, value);
    }


    private void Handle_Clicked(object sender, System.EventArgs e)
    {
        // When the view is not valid, nothing happens and the modal stays open.
        var implementationViewValid = implementationView.IsValidForNextPage();
        if (implementationViewValid)
        {
            Navigation.PopModalAsync();
            // NewLocal becomes NewLocalChanged and Local becomes EditLocalChanged; other statuses
            // stay as they are, and at most one of the two checks matches.
            if (Unit.RecordStatus == LocalRecordStatus.NewLocal)
            {
                Unit.RecordStatus = LocalRecordStatus.NewLocalChanged;
            }
            if (Unit.RecordStatus == LocalRecordStatus.Local)
            {
                Unit.RecordStatus = LocalRecordStatus.EditLocalChanged;
            }
            MessagingCenter.Send(this, "solution_edit_page_closed");

        }
    }

private async void remove_Clicked(object sender, System.EventArgs e)
    {   
        // A base unit can be removed only when it is the sole entry in UnitsInputs.
        if (Unit.Is_Baseunit && Transit.UnitsInputs.Count > 1)
        {
            await DisplayAlert(AppResources.Remove, AppResources.BaseUnitNotRemovable, AppResources.Ok);
            return;            
        }

        // The {UnitNumber} placeholder in the prompt is filled with the unit's UnitPriceCode.
        var remove = await DisplayAlert(AppResources.Remove, AppResources.DeleteUnitQuestion.Replace("{UnitNumber}", Unit.UnitPriceCode), AppResources.Yes, AppResources.No);
        if (remove)
        {
            MainThread.BeginInvokeOnMainThread(() =>
            {
                // A unit with UnitDefLine 0 is dropped from the list and the repository; any other
                // unit stays in the list, marked with status "V".
                if (Unit.UnitDefLine == 0)
                {    
                    try
                    {
                        Transit.UnitsInputs.Remove(Unit);
                        UnitRepository.RemoveInput(Unit);
                    }catch
                    {
                    }
                    
                }
                else
                {
                    Unit.RecordStatus = LocalRecordStatus.NewLocalChanged;
                    Unit.Status = "V";
                }

                // For example, removing the only WIZARD unit that is not "V" leaves a count of 0
                // and clears LastUnit and BaseUnitInput.
                var wizardUnits = Transit.UnitsInputs.FindAll(x => x.Unit_Type == "WIZARD" && x.Status != "V");
                if (wizardUnits.Count == 0)
                {
                    Transit.LastUnit = null;
                    Transit.BaseUnitInput = null;
                }
                Navigation.PopModalAsync();
            });
        }
    }

}
