using Albelio.Solrimex.Api;
using Albelio.Solrimex.Mobile.Controls;
using Albelio.Solrimex.Mobile.Models;
using Albelio.Solrimex.Mobile.Pages;
using Albelio.Solrimex.Mobile.Repositories;
using Albelio.Solrimex.Mobile.ViewModels;
using AlbelioTranslations;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace Albelio.Solrimex.Mobile.Views.Transits;

/// <summary>
/// The units step of a new transit or survey line. Units are added through the unit wizard, and
/// each row can be edited or removed. Copied transits use TransitWizardCopyUnitsPage instead.
/// </summary>
public partial class TransitWizardUnitsPage : ContentView, IAlbelioPaginationPage
{
    public static readonly BindableProperty TransitProperty = BindableProperty.Create(nameof(Transit), typeof(TransitInputViewModel), typeof(TransitWizardUnitsPage), new TransitInputViewModel());

    public static readonly BindableProperty ShowButtonsProperty = BindableProperty.Create(nameof(ShowButtons), typeof(bool), typeof(TransitWizardUnitsPage), defaultValue: true, defaultBindingMode: BindingMode.TwoWay);

    public TransitInputViewModel Transit
    {
        get => (TransitInputViewModel)GetValue(TransitProperty);
        set => SetValue(TransitProperty, value);
    }

    /// <summary>
    /// The hosts set this to false once the worksheet has a number, which hides the add button.
    /// </summary>
    public bool ShowButtons
    {
        get => (bool)GetValue(ShowButtonsProperty);
        set => SetValue(ShowButtonsProperty, value);
    }

    public WorksheetViewModel WorksheetViewModel { get; set; }

    private NewUnitHelpPage newUnitHelpPage;

    private UnitWizardPage unitsWizardPage;

    public event EventHandler toNextPage;

    public TransitWizardUnitsPage()
    {
        // Set before InitializeComponent so the add button's binding to ShowButtons resolves
        // against this view.
        BindingContext = this;

        InitializeComponent();
    }

    public bool IsValidForNextPage()
    {
        // The step is passed only once the transit holds at least one unit that this list shows,
        // so a transit without units cannot go on to the additions.
        return Transit.UnitsInputs.Any(isListedUnit);
    }

    public bool IsValidForPrefPage()
    {
        return true;
    }

    public void OnAppearing()
    {
        loadUnits();
    }

    /// <summary>
    /// Surcharge lines (unit type containing "TOESLAG") belong to the additions step, and units
    /// with status "V" are removed ones that are kept only so the removal can be sent.
    /// </summary>
    private static bool isListedUnit(UnitInput unit)
    {
        return unit.Status != "V" && (unit.Unit_Type == null || !unit.Unit_Type.Contains("TOESLAG"));
    }

    private void loadUnits()
    {
        // The views are built off the UI thread and then swapped in on the main thread in one go,
        // so the list is never seen half-filled.
        _ = Task.Run(() =>
        {
            var unitItems = new List<View>();
            // Units are sorted by solution code, so comparing each code with the previous one adds
            // one title row per solution group.
            string lastsol = "";

            foreach (var unit in Transit.UnitsInputs.FindAll(isListedUnit).OrderBy(x => x.Solution_Code))
            {
                if (lastsol != unit.Solution_Code)
                {
                    var solution = SolutionRepository.FindSolutionByCode(unit.Solution_Code);

                    // When the solution code has no match, no title row is added, but its units
                    // are still listed. A solution without a title shows its description.
                    if (solution != null)
                    {
                        UnitListSolutionTitleView view = new UnitListSolutionTitleView();
                        view.Solution = solution.Solution_Title ?? solution.Solution_descripion;
                        unitItems.Add(view);
                    }
                }

                lastsol = unit.Solution_Code;

                // The row edits the unit itself: a tap on the amount opens the edit page, and a tap
                // on a step restarts the unit wizard from that step.
                var unitView = new UnitExplainedItem();
                unitView.WorksheetViewModel = WorksheetViewModel;
                unitView.Transit = Transit;
                unitView.UnitInput = unit;
                unitView.Amount = unit.Quantity.ToString();
                unitView.Code = unit.UnitPriceCode;
                unitView.Description = unit.Unit_description;
                unitView.Status = unit.Status;

                unitItems.Add(unitView);

                unitView.RemoveItem += async (object? e, EventArgs k) =>
                {
                    // Removal needs the user's confirmation. The unit is then dropped from storage
                    // and from the transit, a save is requested, and the list is rebuilt.
                    if (await Application.Current.MainPage.DisplayAlert(AppResources.AreYouSure, AppResources.DeleteUnitQuestion.Replace("{UnitNumber}", unit.UnitPriceCode), AppResources.Yes, AppResources.No))
                    {
                        UnitRepository.RemoveInput(unit);

                        Transit.UnitsInputs.Remove(unit);

                        MessagingCenter.Send(Application.Current, "worksheet_ready_for_save", WorksheetViewModel);
                        loadUnits();
                    }
                };
            }

            MainThread.BeginInvokeOnMainThread(() =>
            {
                unitsList.Children.Clear();
                foreach (var view in unitItems)
                {
                    unitsList.Children.Add(view);
                }
            });
        });
    }

    private void addUnitButton_Clicked(object sender, EventArgs e)
    {
        // Only one wizard can be open at a time. Clicks made while one is open are ignored.
        if (unitsWizardPage == null)
        {
            // New units are refused once the last unit's base question is past 10.
            if (Transit.LastUnit == null || Transit.LastUnit.Last_Base_Question <= 10)
            {
                unitsWizardPage = new UnitWizardPage { WorksheetViewModel = WorksheetViewModel, TransitInputViewModel = Transit };

                unitsWizardPage.PageClosed += (object? l, EventArgs k) =>
                {
                    // The reference is cleared on every close, also when the wizard was cancelled
                    // on an empty transit, so the add button keeps working. A save is requested
                    // only when the transit holds units.
                    unitsWizardPage = null;

                    if (Transit.UnitsInputs != null && Transit.UnitsInputs.Any())
                    {
                        MessagingCenter.Send(Application.Current, "worksheet_ready_for_save", WorksheetViewModel);
                    }

                    GC.Collect();
                    loadUnits();
                };

                unitsWizardPage.HelpPressed += new EventHandler<string>((sender, breakdown) =>
                {
                    // The wizard has already closed itself here. The reference is cleared so the
                    // add button can open a fresh wizard after help.
                    unitsWizardPage = null;
                    showHelp(breakdown);
                });

                Navigation.PushModalAsync(unitsWizardPage);
            }
            else
            {
                Application.Current.MainPage.DisplayAlert(AppResources.Unit, AppResources.UnableToAddUnit, AppResources.Ok);
            }
        }
    }

    private void showHelp(string breakdown)
    {
        // Only one help page can be open at a time.
        if (newUnitHelpPage == null)
        {
            // The help unit is the first "OVERIG" solution in the worksheet's price book for its
            // index date. When there is none, the user is told instead.
            var helpUnit = UnitWizardItemRepository.FindSolutionsByType("OVERIG", WorksheetViewModel.Worksheet.Price_Book_Code, WorksheetViewModel.Worksheet.Price_Book_Index_Date, true).FirstOrDefault();

            if (helpUnit != null)
            {
                var unitPricebook = UnitRepository.FindUnitPricebookByCode(helpUnit.unit_code, WorksheetViewModel.Worksheet.Price_Book_Code, WorksheetViewModel.Worksheet.Price_Book_Index_Date);

                // Without a price book line the unit cannot be described, so the user gets the
                // same notice as in the unit wizard.
                if (unitPricebook == null)
                {
                    Application.Current.MainPage.DisplayAlert(AppResources.UnitPriceBook, AppResources.PriceBookForUnitNotFound.Replace("{UnitNumber}", helpUnit.unit_code), AppResources.Ok);
                    return;
                }

                // The last two characters are dropped from the breakdown. For example, a string of
                // 6 characters keeps its first 4, and strings of 2 characters or fewer are kept as
                // they are.
                if (breakdown != null && breakdown.Length > 2)
                {
                    breakdown = breakdown.Substring(0, breakdown.Length - 2);
                }

                // The help page is created and pushed on the main thread, because HelpPressed may
                // be raised elsewhere.
                MainThread.BeginInvokeOnMainThread(() =>
                {
                    newUnitHelpPage = new NewUnitHelpPage()
                    {
                        Transit = Transit,
                        Unit = new UnitInput()
                        {
                            Quantity = 1,
                            UnitPriceCode = helpUnit.unit_code,
                            Status = "N",
                            Solution_Code = helpUnit.Solution_code,
                            Solution_Type = "OVERIG",
                            Question_Sequence = breakdown ?? "",
                            GuidReference = Transit.Transit.LocalGuid,
                            RecordStatus = LocalRecordStatus.PENDING,
                            SyncStatus = SyncStatus.UNSYNCED,
                            Pricebook_code = unitPricebook.Price_Book_Code,
                            Unit_description = unitPricebook.Description,
                            Pricebook_index_date = unitPricebook.Index_Date,
                            Unit_of_Measure = unitPricebook.Unit_of_Measure,
                            Unit_of_Measure_Description = unitPricebook.Unit_of_Measure_Description,
                            Unit_Type = helpUnit.Unit_Type
                        }
                    };

                    // When the help page closes, the reference is reset so help can be offered
                    // again. A save is then requested and the list is rebuilt to show the new
                    // unit.
                    newUnitHelpPage.Disappearing += (object? e, EventArgs k) =>
                    {
                        newUnitHelpPage = null;
                        MessagingCenter.Send(Application.Current, "worksheet_ready_for_save", WorksheetViewModel);

                        loadUnits();
                    };

                    Navigation.PushModalAsync(newUnitHelpPage);
                });
            }
            else
            {
                Application.Current.MainPage.DisplayAlert(AppResources.Deviation, AppResources.NoHelpUnit, AppResources.Ok);
            }
        }
    }
}
