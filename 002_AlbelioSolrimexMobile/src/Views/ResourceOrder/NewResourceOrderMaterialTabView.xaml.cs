/*
 * Shows the material lines of a resource order and lets the user set quantities and units for
 * catalog products. OnAppearing fetches the product catalog in the background when none is cached,
 * then loadGeneral copies quantities and units from the order's "MATERIAAL" lines onto matching
 * product view models and shows those rows. The find buttons swap the list between the order's
 * items, recent products, a category and a text search. Each edit writes the view models back into
 * ApiResourceOrderFull through updateLinesFromViewModels.
 */
using AutoMapper;
using Albelio.Solrimex.Api;
using Albelio.Solrimex.Mobile.Api;
using Albelio.Solrimex.Mobile.Controls;
using Albelio.Solrimex.Mobile.Helpers;
using Albelio.Solrimex.Mobile.Services;
using Albelio.Solrimex.Mobile.ViewModels;
using AlbelioTranslations;

namespace Albelio.Solrimex.Mobile.Views.ResourceOrder;

public partial class NewResourceOrderMaterialTabView : ContentView, IAlbelioTabPage
{
    /// <summary>
    /// View models built from the catalog. They are rebuilt by loadGeneral and read by every find
    /// and edit handler, and stay null until the catalog has loaded.
    /// </summary>
    List<ResourceOrderItemViewModel>? resourceOrderItems;
    /// <summary>
    /// Raw catalog returned by the service. It is kept so loadGeneral can rebuild fresh view models
    /// without calling the service again.
    /// </summary>
    List<ApiResourceOrderItems> apiResourceOrderItems;

    public NewResourceOrderMaterialTabView()
    {
        InitializeComponent();
    }

    public List<ResourceOrderItemViewModel>? ResourceOrderItems => resourceOrderItems;

    /// <summary>
    /// The default order is a single instance created once, when the property is registered.
    /// </summary>
    public readonly static BindableProperty ApiResourceOrderFullProperty = BindableProperty.Create(
        propertyName: nameof(ApiResourceOrderFull),
        returnType: typeof(ApiResourceOrderFull),
        declaringType: typeof(NewResourceOrderMaterialTabView),
        defaultValue: new ApiResourceOrderFull());
    public ApiResourceOrderFull ApiResourceOrderFull
    {
        get { return (ApiResourceOrderFull)GetValue(ApiResourceOrderFullProperty); }
        set { SetValue(ApiResourceOrderFullProperty, value); }
    }

    public void OnAppearing()
    {
        // A non-empty cached list skips the network and only reapplies the order lines.
        if (resourceOrderItems == null || resourceOrderItems.Count == 0)
        {
            // Connection check and fetch run off the UI thread, so the alert and the list update
            // in loadGeneral are posted back to the main thread.
            Task.Run(async () =>
            {
                if (await ApiClient.IsConnectionAvailable())
                {
                    apiResourceOrderItems = await ResourceOrderItemsService.All();

                    // Products in the "Plaatmateriaal" category are excluded from this tab.
                    resourceOrderItems = MapperInstance.Instance.Mapper.Map<List<ResourceOrderItemViewModel>>(apiResourceOrderItems.FindAll(x =>
                    {
                        return x.Category.Equals("Plaatmateriaal") == false;
                    }));

                    loadGeneral();
                }
                else
                {
                    MainThread.BeginInvokeOnMainThread(() =>
                    {
                        Application.Current.MainPage.DisplayAlert(AppResources.NoConnection, AppResources.CouldNotLoadProducts, AppResources.Ok);
                    });
                }
            });
        }
        else
        {
            loadGeneral();
        }
    }

    /// <summary>
    /// Fresh view models are mapped each call, so amounts and units come only from the order lines
    /// and not from earlier edits.
    /// </summary>
    private void loadGeneral()
    {
        List<ResourceOrderItemViewModel> itemsToShow = new();
        resourceOrderItems = MapperInstance.Instance.Mapper.Map<List<ResourceOrderItemViewModel>>(apiResourceOrderItems.FindAll(x =>
        {
            return x.Category.Equals("Plaatmateriaal") == false;
        }));

        // The blank check guards the case-sensitive Equals against a null Order_Type.
        foreach (ApiResourceLines? line in ApiResourceOrderFull.Lines.FindAll(x => string.IsNullOrWhiteSpace(x.Order_Type) == false && x.Order_Type.Equals("MATERIAAL")))
        {
            // Matching uses the first product with the line's Item_No, and lines with no catalog
            // match are dropped. If two lines share an item, that item is added twice and the
            // later line's quantity and unit win.
            var item = ResourceOrderItems.Find(x => x.No.Equals(line.Item_No));

            if (item != null)
            {
                item.Amount = line.Order_Quantity;
                item.Base_Unit_of_Measure = line.Unit_of_Measure;
                itemsToShow.Add(item);
            }
        }

        MainThread.BeginInvokeOnMainThread(() =>
        {
            // Clearing the source first makes the list drop its old rows before binding the new
            // list.
            listView.ItemsSource = null;
            listView.ItemsSource = itemsToShow;
        });
    }

    public void ForceReloadViewModels()
    {
        loadGeneral();
    }

    private void minusTapped(object sender, EventArgs args)
    {
        // Relies on the row layout: the tapped image sits in a Grid whose third child is the
        // amount Entry.
        var image = (Image)sender;

        var grid = (Grid)image.Parent;
        var entry = (Entry)grid.Children[2];

        if (string.IsNullOrWhiteSpace(entry.Text))
        {
            entry.Text = "0";
        }

        // A blank box counts as 0. Only values above zero are decremented, so "0" stays "0" and
        // "3" becomes "2".
        if (decimal.TryParse(entry.Text, out decimal value) && value > 0)
        {
            entry.Text = (--value).ToString();
            updateLinesFromViewModels();
        }
    }

    private void addTapped(object sender, EventArgs args)
    {
        var image = (Image)sender;
        var grid = (Grid)image.Parent;
        var entry = (Entry)grid.Children[2];

        if (string.IsNullOrWhiteSpace(entry.Text))
        {
            entry.Text = "0";
        }

        if (decimal.TryParse(entry.Text, out decimal value))
        {
            entry.Text = (++value).ToString();
            updateLinesFromViewModels();
        }
    }

    /// <summary>
    /// The unit sheet appears only when the product has two or more units. The chosen code goes to
    /// both the label and the view model.
    /// </summary>
    private async void oumTapped(object sender, EventArgs args)
    {
        var label = (Label)sender;
        var context = label.BindingContext;
        var viewModel = (ResourceOrderItemViewModel)context;

        if (viewModel.UOMs != null && viewModel.UOMs.Count > 1)
        {
            string action = await Application.Current.MainPage.DisplayActionSheet(AppResources.ChooseEntity, AppResources.Cancel, null, viewModel.UOMs.Select(x => x.Code).ToArray());

            // Dismissing the sheet without a choice gives null, which is no choice either.
            if (action != null && action != AppResources.Cancel)
            {
                label.Text = action;
                viewModel.Base_Unit_of_Measure = action;
                updateLinesFromViewModels();
            }
        }
    }

    private void amountCompleted(object sender, EventArgs args)
    {
        var entry = (Entry)sender;

        if (string.IsNullOrWhiteSpace(entry.Text))
        {
            entry.Text = "0";
        }

        // The parsed value is not used. Parsing only decides whether to save and move on, so
        // unparsable text leaves the row unchanged.
        if (decimal.TryParse(entry.Text, out decimal value))
        {
            updateLinesFromViewModels();
            toNextEntry(entry);
        }
    }

    private async void findByRecentPressed(object sender, EventArgs args)
    {
        try
        {
            // Edits are saved before the rows are replaced, as in the other find handlers.
            updateLinesFromViewModels();
            var orders = await ResourceOrderService.All();

            // find unique products in 5 recent orders
            var uniqueProducts = orders
                .OrderByDescending(x => x.Order.No)
                .Take(5)
                .SelectMany(x => x.Lines)
                .Select(x => x.Item_No)
                .Distinct()
                .ToList();

            // show the recent 50 products from productlist
            var recentResourceOrderItems = resourceOrderItems.Where(x => uniqueProducts.Contains(x.No) && x.Category.Equals("Plaatmateriaal") == false).Take(50);

            MainThread.BeginInvokeOnMainThread(() =>
            {
                listView.ItemsSource = recentResourceOrderItems;
            });
        }
        catch { }
    }

    private void toNextEntry(Entry selectedEntry)
    {
        var item = (ResourceOrderItemViewModel)selectedEntry.BindingContext;
        var list = listView.ItemsSource as List<ResourceOrderItemViewModel>;

        if (list == null)
        {
            return;
        }

        // An item that is not found gives -1, which selects the first row. The last row selects
        // nothing.
        var index = list.IndexOf(item);

        if (index < list.Count - 1)
        {
            listView.SelectedItem = list[index + 1];
        }
    }

    private void findByDefaultPressed(object sender, EventArgs args)
    {
        updateLinesFromViewModels();
        MainThread.BeginInvokeOnMainThread(() =>
        {
            listView.ItemsSource = resourceOrderItems;
        });
    }

    private async void findByCategoryPressed(object sender, EventArgs args)
    {
        if (resourceOrderItems != null)
        {
            updateLinesFromViewModels();
            // Categories appear once each, in order of their first product.
            string[] categories = resourceOrderItems.GroupBy(x => x.Category).Select(x => x.Key).ToArray();
            string action = await Application.Current.MainPage.DisplayActionSheet(AppResources.ChooseCategory, AppResources.Cancel, null, categories);

            // A null result means the sheet was dismissed. Cancel is also ignored.
            if (action != null && action != AppResources.Cancel)
            {
                MainThread.BeginInvokeOnMainThread(() =>
                {
                    listView.ItemsSource = resourceOrderItems.FindAll(x => x.Category.Equals(action));
                });
            }
        }
    }

    private async void findInDescriptionPressed(object sender, EventArgs args)
    {
        if (resourceOrderItems != null)
        {
            updateLinesFromViewModels();
            string? searchFor = await Application.Current.MainPage.DisplayPromptAsync(AppResources.Search, AppResources.SearchingProduct);

            if (string.IsNullOrWhiteSpace(searchFor) == false)
            {
                // Lower-casing both sides makes this a case-insensitive substring match.
                searchFor = searchFor.ToLower().Trim();
                var items = resourceOrderItems.FindAll(x => x.Description.ToLower().Contains(searchFor));

                if (items.Count > 0)
                {
                    MainThread.BeginInvokeOnMainThread(() =>
                    {
                        listView.ItemsSource = items;
                    });
                }
                else
                {
                    // With no hits the current list stays and only an alert is shown.
                    await Application.Current.MainPage.DisplayAlert(AppResources.Search, AppResources.NoProducts, AppResources.Ok);
                }
            }
        }
    }

    private void updateLinesFromViewModels()
    {
        // Before the catalog loads there is nothing to write, so the order lines are left
        // untouched.
        if (resourceOrderItems != null)
        {
            ResourceOrderHelper.UpdateResourceLines(ApiResourceOrderFull, resourceOrderItems);
        }
    }

    private void Entry_Focused(object sender, FocusEventArgs e)
    {
        Entry entry = (Entry)sender;
        if (e.IsFocused)
        {
            // Clearing a plain "0" on focus lets the user type a number directly. Blur restores
            // "0" when the box is left blank.
            if (entry.Text == "0")
            {
                entry.Text = "";
            }
        }
        else
        {
            if (string.IsNullOrWhiteSpace(entry.Text))
            {
                entry.Text = "0";
            }
        }
    }
}
