/*
 * Shows one wizard step that lists a transit's unit inputs grouped by solution, and lets the user
 * delete units, add units through a modal unit wizard, or open a help page that creates an OVERIG
 * unit. OnAppearing calls loadUnits, which builds the item views on a background task and then
 * swaps them into unitsList on the main thread. Every change path (confirmed delete, wizard close
 * with units present, help page disappearing) sends "worksheet_ready_for_save" with
 * WorksheetViewModel and then calls loadUnits again. Moving forward is allowed only once every
 * non-TOESLAG unit has a Copy_Status other than NONE.
 */
using Albelio.Solrimex.Api;
using Albelio.Solrimex.Mobile.Controls;
using Albelio.Solrimex.Mobile.Models;
using Albelio.Solrimex.Mobile.Pages;
using Albelio.Solrimex.Mobile.Repositories;
using Albelio.Solrimex.Mobile.ViewModels;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace Albelio.Solrimex.Mobile.Views.Transits;

public partial class TransitWizardCopyUnitsPage : ContentView, IAlbelioPaginationPage, IAlbelioTabPage
{
    /// <summary>
    /// Each page starts with a fresh TransitInputViewModel as its default value until the binding
    /// supplies one.
    /// </summary>
    public static readonly BindableProperty TransitProperty = BindableProperty.Create(nameof(Transit), typeof(TransitInputViewModel), typeof(TransitWizardUnitsPage), new TransitInputViewModel());

    public TransitInputViewModel Transit
    {
        get => (TransitInputViewModel)GetValue(TransitProperty);
        set => SetValue(TransitProperty, value);
    }

    /// <summary>
    /// Handed to every item view and to the unit wizard, sent with each save message, and the
    /// source of the price book code and index date in showHelp.
    /// </summary>
    public WorksheetViewModel WorksheetViewModel { get; set; }

    private SolutionEditPage solutionEditPage;

    private NewUnitHelpPage newUnitHelpPage;


    private bool loadingUnits = false;
    private UnitWizardPage unitsWizardPage;

    public event EventHandler toNextPage;

    public TransitWizardCopyUnitsPage()
    {
        InitializeComponent();
    }

    public bool IsValidForNextPage()
    {
        // Only units whose type equals TOESLAG are skipped here, while the list skips any type
        // containing it. With no other units the step is invalid. Example: units X (UPDATED) and Y
        // (NONE) give false; once Y leaves NONE, it gives true.
        if (Transit.UnitsInputs.FindAll(x => x.Unit_Type != "TOESLAG").Count > 0)
        {
            return Transit.UnitsInputs.FindAll(x => x.Unit_Type != "TOESLAG").All(x => x.Copy_Status != Copy_Status.NONE);
        }

        return false;
    }

    /// <summary>
    /// Going back is always allowed.
    /// </summary>
    public bool IsValidForPrefPage()
    {
        return true;
    }

    public void OnAppearing() {
        loadUnits(); 
    }

    private void loadUnits ()
    {
        // Returns only when a load is running and the wizard is open; in every other case a new
        // load starts.
        if(loadingUnits && unitsWizardPage != null)
            return;

       // The task is not awaited, so OnAppearing and the event handlers return before the list is
       // rebuilt.
       _ = Task.Run(() => {
            loadingUnits = true;

            var unitItems = new List<View>();
            string lastsol = "";

            // Sorting by Solution_Code keeps units of one solution next to each other, so a header
            // is added only when the code changes. Example: codes A, A, B give header A, unit,
            // unit, header B, unit. A code with no solution found gets no header, but its units
            // are still listed.
            foreach (var unit in Transit.UnitsInputs.FindAll(x=>x.Unit_Type.Contains("TOESLAG") == false).OrderBy(x => x.Solution_Code))
            {
                if (lastsol != unit.Solution_Code) 
                {
                    var solution = SolutionRepository.FindSolutionByCode(unit.Solution_Code);

                    if (solution != null)
                    {
                        UnitListSolutionTitleView view = new UnitListSolutionTitleView();

                        string text;
                        // Falls back to the description when the solution has no title.
                        if(solution.Solution_Title == null)
                        {
                            text= solution.Solution_descripion;
                        }
                        else
                        {
                            text =solution.Solution_Title;
                        }

                        view.Solution = text;
                        
                        unitItems.Add(view);
                    }
                }

                lastsol = unit.Solution_Code;

                var unitView = new UnitExplainedItem();
                unitView.WorksheetViewModel = WorksheetViewModel;
                unitView.Transit = Transit;
                unitView.UnitInput = unit;
                unitView.Amount = unit.Quantity.ToString();
                unitView.Code = unit.UnitPriceCode;
                unitView.Description = unit.Unit_description;

                unitView.Status = unit.Status;

                unitItems.Add(unitView);

                // The handler captures this iteration's unit and view. The prompt puts the unit's
                // price code in place of {UnitNumber}.
                unitView.RemoveItem += (async (object? e, EventArgs k) =>
                {
                    if (await Application.Current.MainPage.DisplayAlert(AlbelioTranslations.AppResources.AreYouSure, AlbelioTranslations.AppResources.DeleteUnitQuestion.Replace("{UnitNumber}", unitView.UnitInput.UnitPriceCode), AlbelioTranslations.AppResources.Yes, AlbelioTranslations.AppResources.No))
                    {
                        // The unit is removed from storage first and then from the in-memory list
                        // that validation and the next load read.
                        UnitRepository.RemoveInput(unit);

                        Transit.UnitsInputs.Remove(unit);

                        MessagingCenter.Send(Application.Current, "worksheet_ready_for_save", WorksheetViewModel);
                        loadUnits();
                    }
                });
            }
            // Views are created on the background task, but unitsList may only be changed on the
            // main thread. Clearing first means the list shows exactly the new snapshot.
            MainThread.BeginInvokeOnMainThread(() => {
                unitsList.Children.Clear();
                foreach (var view in unitItems)
                {
                    unitsList.Children.Add(view);
                }
            });

            // Cleared once the UI update has been queued, which may be before it has run.
            loadingUnits = false;
        });
    }

    private void addUnitButton_Clicked(object sender, EventArgs e)
    {
        // While a wizard is open, further clicks do nothing.
        if(unitsWizardPage == null)
        {
            // Adding is refused when the last unit's Last_Base_Question is above 10; with no last
            // unit it is always allowed.
            if(Transit.LastUnit == null || Transit.LastUnit.Last_Base_Question <= 10)
            {
                unitsWizardPage = new UnitWizardPage { WorksheetViewModel = WorksheetViewModel, TransitInputViewModel = Transit };
                // Taken before the wizard opens so PageClosed can tell whether a unit was added.
                // For example, 3 before and 4 after means one was added.
                var unitCountBefore = Transit.UnitsInputs?.Count ?? 0;

                unitsWizardPage.PageClosed += ((object? l, EventArgs k) =>
                {
                    // On close, the wizard reference is cleared; the list is reloaded only when
                    // the transit holds units. A unit added by the wizard is the newest one and is
                    // marked UPDATED, so it counts as reviewed.
                    if (unitsWizardPage.TransitInputViewModel.UnitsInputs != null && unitsWizardPage.TransitInputViewModel.UnitsInputs.Any())
                    {
                        if (unitsWizardPage.TransitInputViewModel.UnitsInputs.Count > unitCountBefore)
                        {
                            unitsWizardPage.TransitInputViewModel.UnitsInputs.Last().Copy_Status = Copy_Status.UPDATED;
                        }

                        MessagingCenter.Send(Application.Current, "worksheet_ready_for_save", WorksheetViewModel);
                        GC.Collect();
                        unitsWizardPage = null;
                        loadUnits();
                    }
                    else
                    {
                        unitsWizardPage = null;
                    }
                });

                // The wizard reference is cleared so a later click can open a new one. The
                // breakdown string from the wizard goes on to showHelp.
                unitsWizardPage.HelpPressed += new EventHandler<string>((sender, breakdown) =>
                {
                    unitsWizardPage = null;
                    showHelp(breakdown);
                });

                Navigation.PushModalAsync(unitsWizardPage);
            }
            else
            {
                Application.Current.MainPage.DisplayAlert(AlbelioTranslations.AppResources.Unit, AlbelioTranslations.AppResources.UnableToAddUnit, AlbelioTranslations.AppResources.Ok);
            }
        }
    }

    private void showHelp(string breakdown)
    {
        // Only one help page can be open at a time.
        if (newUnitHelpPage == null)
        {
            // Takes the first OVERIG unit for the worksheet's price book code and index date. If
            // there is none, the alert below is shown instead.
            var helpUnit = UnitWizardItemRepository.FindSolutionsByType("OVERIG", WorksheetViewModel.Worksheet.Price_Book_Code, WorksheetViewModel.Worksheet.Price_Book_Index_Date, true).FirstOrDefault();

            if (helpUnit != null)
            {
                // Drops the last two characters when the string is longer than two, so "ABCDE"
                // becomes "ABC". Shorter strings are kept as they are.
                if (breakdown.Length > 2)
                {
                    breakdown = breakdown.Substring(0, breakdown.Length - 2);
                }

                // The price-book entry supplies the code, description, index date and units of
                // measure copied into the new unit.
                var unitPricebook = UnitRepository.FindUnitPricebookByCode(helpUnit.unit_code, WorksheetViewModel.Worksheet.Price_Book_Code, WorksheetViewModel.Worksheet.Price_Book_Index_Date);

                MainThread.BeginInvokeOnMainThread(() => {
                    // The new unit has quantity 1 and status "N", is pending and unsynced, and is
                    // tied to the transit through its LocalGuid.
                    newUnitHelpPage = new NewUnitHelpPage() { 
                        Transit = Transit,
                        Unit = new UnitInput() { 
                            Quantity = 1, 
                            UnitPriceCode = helpUnit.unit_code,
                            Status = "N", 
                            Solution_Code = helpUnit.Solution_code, 
                            Solution_Type = "OVERIG", 
                            Question_Sequence = breakdown, 
                            GuidReference = Transit.Transit.LocalGuid, 
                            RecordStatus = LocalRecordStatus.PENDING, 
                            SyncStatus = SyncStatus.UNSYNCED,
                            Pricebook_code = unitPricebook.Price_Book_Code,
                            Unit_description =  unitPricebook.Description,
                            Pricebook_index_date = unitPricebook.Index_Date,
                            Unit_of_Measure = unitPricebook.Unit_of_Measure,
                            Unit_of_Measure_Description = unitPricebook.Unit_of_Measure_Description,
                            Unit_Type = helpUnit.Unit_Type
                        }
                    };

                    // Whenever the help page goes away, the reference is cleared so help can open
                    // again, and the worksheet is flagged for saving and the list is rebuilt.
                    newUnitHelpPage.Disappearing += ((object? e, EventArgs k) => {

                        newUnitHelpPage = null;
                        MessagingCenter.Send(Application.Current, "worksheet_ready_for_save", WorksheetViewModel);
                        
                        loadUnits();
                    });

                    Navigation.PushModalAsync(newUnitHelpPage);
                }); 
            }
            else
            {
                Application.Current.MainPage.DisplayAlert(AlbelioTranslations.AppResources.Deviation, AlbelioTranslations.AppResources.NoHelpUnit, AlbelioTranslations.AppResources.Ok);
            }
        }
    }
}
