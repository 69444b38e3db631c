/*
 * Shows a worksheet's item lines, except those marked Removed, as tappable list entries, and lets
 * the user change a line's quantity, delete it by entering zero or less, or add a product chosen
 * by category and then description. Each edit goes through a modal DecimalInputPage. When that
 * page disappears with Success, its Disappearing handler updates Worksheet.ItemLines and record
 * statuses, rebuilds the list through loadProducts, and sends "worksheet_ready_for_save" with the
 * worksheet. The list is built only once OnAppearing is called.
 */
using System.Linq;
using Albelio.Solrimex.Api;
using Albelio.Solrimex.Mobile.Common;
using Albelio.Solrimex.Mobile.Controls;
using Albelio.Solrimex.Mobile.Models;
using Albelio.Solrimex.Mobile.Pages;
using Albelio.Solrimex.Mobile.Repositories;
using Albelio.Solrimex.Mobile.Services;
using Albelio.Solrimex.Mobile.ViewModels;
using AlbelioTranslations;

namespace Albelio.Solrimex.Mobile.Views.Worksheet;
using Api = Albelio.Solrimex.Api;

public partial class WorksheetProductsTabView : ContentView, IAlbelioTabPage
{
    public WorksheetProductsTabView()
	{
		// Set before InitializeComponent so bindings in the XAML resolve against this view and its
		// Worksheet property.
		BindingContext = this;

        InitializeComponent();
	}
    public static readonly BindableProperty WorkwheetViewModelProperty =
        BindableProperty.Create(nameof(WorksheetViewModel), typeof(WorksheetViewModel), typeof(WorksheetProductsTabView), new WorksheetViewModel(), BindingMode.TwoWay);

    public WorksheetViewModel Worksheet
    {
        get => (WorksheetViewModel)GetValue(WorkwheetViewModelProperty);
        set => SetValue(WorkwheetViewModelProperty, value);
    }
    
    /// <summary>
    /// Holds the modal opened by tapping an existing line; while it is non-null, further taps are
    /// ignored until the Disappearing handler clears it.
    /// </summary>
    DecimalInputPage inputPage;

    public void OnAppearing()
    {
        // A worksheet that already has a number cannot get new products from this view, so the add
        // button is hidden.
        if (!string.IsNullOrWhiteSpace(Worksheet.Worksheet.No))
        {
            addButton.IsVisible = false;
        }
        loadProducts();
    }
    
    private void loadProducts()
    {
        // loadProducts runs again after every edit, so the old entries and their tap recognizers
        // are dropped and rebuilt from ItemLines.
        productsList.Children.Clear();

        var itemLins = Worksheet.ItemLines.FindAll(x => x.RecordStatus != LocalRecordStatus.Removed);

        foreach (var itemLine in itemLins)
        {
            var listItem = new ProductListItem();
            listItem.ListItem = itemLine;
            
            // Without a matching product the item number is shown as the description.
            var product = ProductRepository.FindByNo(itemLine.Item_No);
            
            if (product != null)
            {
                listItem.Description = product.Description;
            }
            else
            {
                listItem.Description = itemLine.Item_No;
            }

            // Quantity 2.456 with unit "KG" shows as "2.46 KG"; 0.5 shows as "0.50".
            listItem.Amount =
                Math.Round(itemLine.Quantity, 2).ToString("#0.00") + " " + itemLine.Unit_of_Measure;
            
            productsList.Children.Add(listItem);
                
            var tapGesture = new TapGestureRecognizer();

            tapGesture.Tapped += (s, e) =>
            {
                // Stops a second modal from opening when the entry is tapped again before the
                // first closes.
                if (inputPage != null)
                {
                    return;
                }

                // The question fills both placeholders, with the unit in lower case, and starts
                // from the line's current quantity.
                inputPage = new DecimalInputPage(new DecimalInputViewModel()
                {
                    DecimalQuestion = AppResources.AmountOfUnitsAndDescriptionQuestion.Replace("{UnitOfMeasure}", itemLine.Unit_of_Measure.ToLower()).Replace("{Description}", listItem.Description),
                    DecimalValue = itemLine.Quantity,
                });
                inputPage.Disappearing += (e, s) =>
                {
                    // A cancelled input changes nothing, but inputPage is still cleared below.
                    if (inputPage.ViewModel.Success)
                    {
                        if (inputPage.ViewModel.DecimalValue > 0)
                        {
                            itemLine.Quantity = inputPage.ViewModel.DecimalValue;
                            
                            // Only NormalRecord becomes Changed; a line still in New status keeps
                            // it.
                            if (itemLine.RecordStatus == LocalRecordStatus.NormalRecord)
                            {
                                itemLine.RecordStatus = LocalRecordStatus.Changed;
                            }
                            
                            loadProducts();
                        }
                        else
                        {
                            // A value of zero or less deletes the line in the repository, marks it
                            // Removed and takes it out of ItemLines before the list is rebuilt.
                            WorksheetRepository.DeleteItemLine(itemLine);
                            itemLine.RecordStatus = LocalRecordStatus.Removed;
                            Worksheet.ItemLines.Remove(itemLine);
                            loadProducts();
                        }
                        
                        // Sent after both a quantity change and a deletion.
                        MessagingCenter.Send(Microsoft.Maui.Controls.Application.Current, "worksheet_ready_for_save", Worksheet);
                    }
                    
                    // Cleared on every close so the next tap can open a new input page.
                    inputPage = null;
                };
                Navigation.PushModalAsync(inputPage);
            };

            listItem.GestureRecognizers.Add(tapGesture);
        }
    }

    async void Handle_Clicked(object sender, System.EventArgs e)
    {
        // With no products nothing is shown.
        var products = ProductRepository.AllProducts();
        if (products.Count > 0)
        {
            // Each category appears once in the action sheet, in sorted order.
            var groups = products
                .OrderBy(x => x.ItemCategoryName)
                .Select(x => x.ItemCategoryName)
                .Distinct()
                .ToArray();

            var groupAction = await Microsoft.Maui.Controls.Application.Current.MainPage.DisplayActionSheet(AppResources.ChooseGroup, AppResources.Cancel, null, groups);

            // A null result or Cancel ends the flow without opening the input page.
            if (!string.IsNullOrEmpty(groupAction) && groupAction != AppResources.Cancel)
            {
                var productNames = products.FindAll(x => x.ItemCategoryName == groupAction).Select(x => x.Description).ToArray();
                var productAction = await Microsoft.Maui.Controls.Application.Current.MainPage.DisplayActionSheet(AppResources.ChooseProduct, AppResources.Cancel, null, productNames);
                if (!string.IsNullOrEmpty(productAction) && productAction != AppResources.Cancel)
                {
                    // The product is matched back by its description text, the only value the
                    // action sheet returns.
                    var selectedProduct = products.Find(x => x.Description == productAction);

                    // This local page has no guard like the field used for existing lines.
                    var inputPage = new DecimalInputPage(new DecimalInputViewModel()
                    {
                        DecimalQuestion = AppResources.AmountOfUnitsAndDescriptionQuestion.Replace("{UnitOfMeasure}", selectedProduct.Base_Unit_of_Measure.ToLower()).Replace("{Description}", selectedProduct.Description),
                        DecimalValue = 0m,
                    });
                    inputPage.Disappearing += (e, s) =>
                    {
                        if (inputPage.ViewModel.Success)
                        {
                            // Entering zero or less here adds nothing and sends no save message.
                            if (inputPage.ViewModel.DecimalValue > 0)
                            {
                                // An existing visible line for the same product gets the entered
                                // amount added to it, so 3 plus an entry of 2 gives 5.
                                var itemLine = Worksheet.ItemLines.Find(x => x.Item_No == selectedProduct.No && x.RecordStatus != LocalRecordStatus.Removed);
                                if (itemLine == null)
                                {
                                    // New lines use the product's base unit, carry the worksheet
                                    // number and start as New with ToSync.
                                    Worksheet.ItemLines.Add(new FSWItemLine()
                                    {
                                        Item_No = selectedProduct.No,
                                        Quantity = inputPage.ViewModel.DecimalValue,
                                        QuantitySpecified = true,
                                        Unit_of_Measure = selectedProduct.Base_Unit_of_Measure,
                                        Worksheet_No = Worksheet.Worksheet.No,
                                        RecordStatus = LocalRecordStatus.New,
                                        SyncStatus = Api.SyncStatus.ToSync,
                                    });
                                }
                                else
                                {
                                    if (itemLine.RecordStatus == LocalRecordStatus.NormalRecord)
                                    {
                                        itemLine.RecordStatus = LocalRecordStatus.Changed;
                                    }
                                    
                                    // Lines marked removed are not matched above, so the product
                                    // gets a new visible line instead.
                                    itemLine.Quantity += inputPage.ViewModel.DecimalValue;
                                }

                                loadProducts();
                                MessagingCenter.Send(Microsoft.Maui.Controls.Application.Current, "worksheet_ready_for_save", Worksheet);
                            }
                        }
                    };
                    await Navigation.PushModalAsync(inputPage);
                }
            }
        }
    }
}
