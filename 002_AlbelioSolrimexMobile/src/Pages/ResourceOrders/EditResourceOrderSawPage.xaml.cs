/*
 * A modal page for adding or editing one sawn line on a resource order. On appearing it loads the
 * product list in the background and fills the picker with one category. It then preselects the
 * product the line already refers to. Choosing a product copies its number and unit onto the line,
 * takes a length from its dimensions, and shows or hides the width row. Add checks the required
 * fields, puts the line into the order's Lines if it is not there yet, and closes the modal.
 */
using System;
using System.Collections.Generic;
using Albelio.Solrimex.Api;

namespace Albelio.Solrimex.Mobile.Pages.ResourceOrders;

public partial class EditResourceOrderSawPage
{
    /// <summary>
    /// The order that receives the edited line when Add is pressed.
    /// </summary>
    public static readonly BindableProperty
        ApiResourceOrderFullProperty =
            BindableProperty.Create(nameof(ApiResourceOrderFull), typeof(ApiResourceOrderFull), typeof(EditResourceOrderSawPage),
                                    new ApiResourceOrderFull());

    /// <summary>
    /// The line being edited; the XAML binds to its members through this page.
    /// </summary>
    public static readonly BindableProperty ApiResourceLinesProperty =
        BindableProperty.Create(nameof(ApiResourceLines), typeof(ApiResourceLines), typeof(EditResourceOrderSawPage),
                                new ApiResourceLines());


    /// <summary>
    /// Product list cached across appearances, so it is fetched again only while it is null or
    /// empty.
    /// </summary>
    private List<ApiResourceOrderItems>? resourceOrderItems;

    public EditResourceOrderSawPage()
    {
        // XAML bindings resolve against this page's own bindable properties.
        BindingContext = this;

        InitializeComponent();

        // Also runs when OnAppearing preselects an existing product, so the values below are
        // written again for that product. Example: dimensions "2440x1220" split into "2440" and
        // "1220", giving Length 2440.
        productPicker.SelectedIndexChanged += (e, k) =>
        {
            ApiResourceOrderItems? selectedItem = (ApiResourceOrderItems)productPicker.SelectedItem;
            ApiResourceLines.Item_No = selectedItem.No;
            ApiResourceLines.Unit_of_Measure = selectedItem.Base_Unit_of_Measure;

            // Length is only taken from a size that contains an "x", and only from the text before
            // the first space or "x". That text must be a plain integer, because int.Parse throws on
            // anything else.
            if (!string.IsNullOrWhiteSpace(selectedItem.Dimensions) && selectedItem.Dimensions.ToLower().Contains("x"))
            {
                var items = selectedItem.Dimensions.ToLower().Split(' ', 'x');

                if (items.Length > 0 && !string.IsNullOrWhiteSpace(items[0]))
                {
                    ApiResourceLines.Length = int.Parse(items[0]);
                    // Raised for the whole property, so bindings on members of the line object
                    // read the changed value again.
                    OnPropertyChanged(nameof(ApiResourceLines));
                }
            }
            
            // Lines in unit "M1" have no width: the row collapses to height 0 and Width is set to
            // 0, which addPressed accepts for this unit only.
            if (selectedItem.Base_Unit_of_Measure == "M1")
            {
                widthRow.Height = new GridLength(0);
                ApiResourceLines.Width = 0;
                OnPropertyChanged(nameof(ApiResourceLines));
            }
            else
            {
                // Restores the row height when a product with another unit is chosen after an "M1"
                // one.
                widthRow.Height = new GridLength(30);
            }
        };
    }

    public ApiResourceOrderFull ApiResourceOrderFull
    {
        get => (ApiResourceOrderFull)GetValue(ApiResourceOrderFullProperty);
        set => SetValue(ApiResourceOrderFullProperty, value);
    }

    public ApiResourceLines ApiResourceLines
    {
        get => (ApiResourceLines)GetValue(ApiResourceLinesProperty);
        set => SetValue(ApiResourceLinesProperty, value);
    }

    protected override void OnAppearing()
    {
        if (resourceOrderItems is null || resourceOrderItems.Count == 0)
        {
            // Runs off the UI thread; every picker or alert update is posted back through
            // MainThread.
            Task.Run(async () =>
            {
                if (await Api.ApiClient.IsConnectionAvailable())
                {
                    resourceOrderItems = await Services.ResourceOrderItemsService.All();

                    if (resourceOrderItems is not null)
                    {
                        MainThread.BeginInvokeOnMainThread(() =>
                        {
                            // Only products in this exact category are offered. The preselection
                            // below matches on item number.
                            productPicker.ItemsSource = resourceOrderItems
                                .FindAll(x => x.Category.Equals("Plaatmateriaal"));

                            if (ApiResourceLines != null && !string.IsNullOrWhiteSpace(ApiResourceLines.Item_No))
                            {
                                var existingOrderLine = resourceOrderItems.Find(x => x.No.Equals(ApiResourceLines.Item_No));

                                if (existingOrderLine != null)
                                {
                                    productPicker.SelectedItem = existingOrderLine;
                                }
                            }
                        });
                    }
                }
                else
                {
                    MainThread.BeginInvokeOnMainThread(async () =>
                    {
                        // The cache stays null here, so the next appearance tries to load again.
                        await Application.Current.MainPage.DisplayAlert(AlbelioTranslations.AppResources.NoConnection,
                            AlbelioTranslations.AppResources.CouldNotLoadProducts,
                            AlbelioTranslations.AppResources.Ok);
                    });
                }
            });
        }
    }

    async void cancelPressed(object? sender, EventArgs e)
    {
        await Navigation.PopModalAsync();
    }

    async void addPressed(object? sender, EventArgs e)
    {
        // && binds tighter than ||, so a zero width fails only for non-"M1" products. Example:
        // unit "M1", Length 300, Width 0, quantity 2 passes.
        if (productPicker.SelectedItem is null 
            || ApiResourceLines.Length is 0 
            || ((ApiResourceOrderItems)productPicker.SelectedItem).Base_Unit_of_Measure != "M1" && ApiResourceLines.Width is 0
            || ApiResourceLines.Order_Quantity is 0)
        {
            await DisplayAlert(AlbelioTranslations.AppResources.FillAllFields,
                               AlbelioTranslations.AppResources.FillAllFields,
                               AlbelioTranslations.AppResources.Ok);
            return;
        }

        if (productPicker.SelectedItem is not null)
        {
            ApiResourceLines.Item_No = ((ApiResourceOrderItems)productPicker.SelectedItem).No;
            ApiResourceLines.Unit_of_Measure = ((ApiResourceOrderItems)productPicker.SelectedItem).Base_Unit_of_Measure;
            ApiResourceLines.Item_Description = ((ApiResourceOrderItems)productPicker.SelectedItem).Description;

            // When an existing line is edited, it is already in Lines, so it is changed in place
            // and not added a second time.
            if (!ApiResourceOrderFull.Lines.Contains(ApiResourceLines))
            {
                ApiResourceOrderFull.Lines.Add(ApiResourceLines);
            }

            await Navigation.PopModalAsync();
        }
    }
}
