/*
 * Lists the worksheet's price-book units that can be added to a transit, and records a chosen one
 * with a quantity the user enters. When the page first appears, solutions and price-book units are
 * loaded off the UI thread, then matched by unit code into pressable list items. Pressing an item
 * prompts for a quantity. A positive amount becomes a new, unsynced UnitInput appended to the
 * transit view model's inputs, and the modal page closes. WorksheetViewModel and
 * TransitInputViewModel must be assigned before the page appears.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading.Tasks;
using Albelio.Solrimex.Api;
using Albelio.Solrimex.Mobile.Models;
using Albelio.Solrimex.Mobile.Repositories;
using Albelio.Solrimex.Mobile.ViewModels;
using Albelio.Solrimex.Mobile.Views.Transits;
using Microsoft.Maui;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;

namespace Albelio.Solrimex.Mobile.Pages
{
    public partial class UnitSearchPage : ContentPage
    {
        public UnitSearchPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Supplies the transit's LocalGuid that new unit inputs reference, and the UnitsInputs
        /// collection they are added to.
        /// </summary>
        public TransitInputViewModel TransitInputViewModel { get; set; }

        /// <summary>
        /// Its worksheet's price book code and index date decide which solutions and price-book
        /// units are loaded.
        /// </summary>
        public WorksheetViewModel WorksheetViewModel { get; set; }

        protected override void OnAppearing()
        {
            // The list is filled only once, so returning to the page keeps the existing items
            // instead of adding duplicates.
            if (unitsList.Children.Count == 0)
            {
                // Both lookups run on a worker thread, and the list item views are created and
                // added only inside the main-thread callback.
                Task.Run(() =>
                {
                    List<UnitWizardItemImplementationViewModel> additionUnits = UnitWizardItemRepository.FindSolutionsByType("TOESLAG", WorksheetViewModel.Worksheet.Price_Book_Code, WorksheetViewModel.Worksheet.Price_Book_Index_Date, true);
                    List<UnitPricebook> unitsPriceBookCodes = UnitRepository.FindUnitPricebook(WorksheetViewModel.Worksheet.Price_Book_Code, WorksheetViewModel.Worksheet.Price_Book_Index_Date);

                    MainThread.BeginInvokeOnMainThread(() =>
                    {
                        foreach (UnitWizardItemImplementationViewModel unitItem in additionUnits)
                        {
                            UnitWizardItemImplementationViewModel additionItem = unitItem;
                            // Find returns the first price-book entry with a matching code, or
                            // null, so solutions without an entry are skipped and get no list
                            // item.
                            UnitPricebook unitPricebook = unitsPriceBookCodes.Find(x => x.Code == unitItem.unit_code);
                            if (unitPricebook != null)
                            {
                                AdditionSearchListItem listItem = new AdditionSearchListItem();
                                listItem.Description = unitPricebook.Description;
                                listItem.Code = unitItem.unit_code;
                                listItem.Pricebook = unitPricebook;
                                listItem.WizardItem = additionItem;
                                unitsList.Children.Add(listItem);
                                // The handler captures this item's solution and price-book entry,
                                // so each press adds exactly the unit that was shown.
                                listItem.Pressed += (sender, e) =>
                                {
                                    addUnit(additionItem, unitPricebook);
                                };
                            }
                        }
                    });
                });
            }
        }

        private async void addUnit(UnitWizardItemImplementationViewModel wizardItem, UnitPricebook unitPricebook)
        {
            // The question's placeholders are filled with the lowercased unit-of-measure
            // description and the unit description. Cancel yields a null result, which the
            // whitespace check below ignores.
            string result = await DisplayPromptAsync(
                AlbelioTranslations.AppResources.Amount,
                AlbelioTranslations.AppResources.AmountOfUnitsAndDescriptionQuestion
                    .Replace("{UnitOfMeasure}", unitPricebook.Unit_of_Measure_Description.ToLower())
                    .Replace("{Description}", unitPricebook.Description),
                "OK", "Cancel", null, -1, Keyboard.Numeric, "");

            Device.BeginInvokeOnMainThread(async () =>
            {
                if (!string.IsNullOrWhiteSpace(result))
                {
                    decimal quantity;
                    // Any "." or "," becomes the current culture's decimal separator, so both "2.5" and
                    // "2,5" read as 2.5 on any culture. Text that fails to parse leaves
                    // quantity at 0, so nothing is stored.
                    decimal.TryParse(result.Replace(",", ".").Replace(".", NumberFormatInfo.CurrentInfo.NumberDecimalSeparator), out quantity);
                    // Zero, negative and unparsable amounts are ignored, and the page stays open
                    // for another try.
                    if (quantity > decimal.Zero)
                    {
                        UnitInput unitInput = new UnitInput
                        {
                            Quantity = quantity,
                            UnitPriceCode = wizardItem.unit_code,
                            Status = "N",
                            Solution_Code = wizardItem.Solution_code,
                            Question_Sequence = "",
                            GuidReference = TransitInputViewModel.Transit.LocalGuid,
                            RecordStatus = LocalRecordStatus.New,
                            SyncStatus = SyncStatus.NotSynced,
                            Pricebook_code = unitPricebook.Price_Book_Code,
                            Unit_description = unitPricebook.Description,
                            Pricebook_index_date = unitPricebook.Index_Date,
                            Unit_of_Measure = unitPricebook.Unit_of_Measure,
                            Unit_of_Measure_Description = unitPricebook.Unit_of_Measure_Description,
                            Unit_Type = wizardItem.Unit_Type
                        };
                        // Only the in-memory collection changes here; the record is marked New and
                        // NotSynced for later handling.
                        TransitInputViewModel.UnitsInputs.Add(unitInput);
                        // Closes the page after a single unit has been added.
                        await Navigation.PopModalAsync(true);
                    }
                }
            });
        }

        private void Handle_Clicked(object sender, EventArgs e)
        {
            // Closes the page without adding anything, and the returned task is not awaited.
            Navigation.PopModalAsync(true);
        }
    }
}
