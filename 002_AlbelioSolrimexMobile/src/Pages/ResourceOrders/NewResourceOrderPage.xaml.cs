/*
 * A modal page for building a new resource order, split across four tab views (general, material,
 * special, saw list) that all share one ApiResourceOrderFull instance. The constructor stacks
 * every tab in the same grid cell and registers each with the tab bar. On every tab switch, and
 * again on close, the material tab's items are merged into the order lines and the order is
 * written to a folder. A detail page can be opened once at a time; when it disappears, the
 * material tab's view models are rebuilt.
 */
using Albelio.Solrimex.Api;
using Albelio.Solrimex.Mobile.Common;
using Albelio.Solrimex.Mobile.Controls;
using Albelio.Solrimex.Mobile.Helpers;
using Albelio.Solrimex.Mobile.Views.ResourceOrder;

namespace Albelio.Solrimex.Mobile.Pages.ResourceOrders;

public partial class NewResourceOrderPage : ContentPage
{
    /// <summary>
    /// The default is a single object created once by this static initializer. Only assignments
    /// through the CLR setter below pass the order on to the tabs.
    /// </summary>
    public static readonly BindableProperty ApiResourceOrderFullProperty = BindableProperty.Create(nameof(ApiResourceOrderFull), typeof(ApiResourceOrderFull), typeof(NewResourceOrderPage), new ApiResourceOrderFull());

    public ApiResourceOrderFull ApiResourceOrderFull
    {
        get => (ApiResourceOrderFull)GetValue(ApiResourceOrderFullProperty);
        set
        {
            SetValue(ApiResourceOrderFullProperty, value);
            // Every tab gets the same reference, so edits in one tab are seen by the others and by
            // the save.
            generalTabPage.ApiResourceOrderFull = value;
            meterialTabPage.ApiResourceOrderFull = value;
            specialTabPage.ApiResourceOrderFull = value;
            sawListTabPage.ApiResourceOrderFull = value;
        } 
    }

    private NewResourceOrderGeneralTabPage generalTabPage = new NewResourceOrderGeneralTabPage();
    private NewResourceOrderMaterialTabView meterialTabPage = new NewResourceOrderMaterialTabView();
    private NewResourceOrderSpecialTabView specialTabPage = new NewResourceOrderSpecialTabView();
    private NewResourceOrderSawListTabPage sawListTabPage = new NewResourceOrderSawListTabPage();
    private ResourceOrderDetailPage resourceOrderDetailPage;


    public NewResourceOrderPage()
    {
        // Set before InitializeComponent so XAML bindings resolve against the page itself.
        BindingContext = this;
        InitializeComponent();
        // All four tabs sit in row 2, column 0 and overlap there, so IsVisible decides which one
        // shows; only the general tab starts visible.
        generalTabPage.IsVisible = true;
        Grid.SetRow(generalTabPage, 2);
        Grid.SetColumn(generalTabPage, 0);
        grid.Children.Add(generalTabPage);
        albelioTabBar.AddTab(new AlbelioTab { Text = AlbelioTranslations.AppResources.General, View = generalTabPage });
        meterialTabPage.IsVisible = false;
        Grid.SetRow(meterialTabPage, 2);
        Grid.SetColumn(meterialTabPage, 0);
        grid.Children.Add(meterialTabPage);
        albelioTabBar.AddTab(new AlbelioTab { Text = AlbelioTranslations.AppResources.Material, View = meterialTabPage });
        specialTabPage.IsVisible = false;
        Grid.SetRow(specialTabPage, 2);
        Grid.SetColumn(specialTabPage, 0);
        grid.Children.Add(specialTabPage);
        albelioTabBar.AddTab(new AlbelioTab { Text = AlbelioTranslations.AppResources.Special, View = specialTabPage });

        sawListTabPage.IsVisible = false;
        Grid.SetRow(sawListTabPage, 2);
        Grid.SetColumn(sawListTabPage, 0);
        grid.Children.Add(sawListTabPage);
        albelioTabBar.AddTab(new AlbelioTab { Text = AlbelioTranslations.AppResources.SawList, View = sawListTabPage });

        albelioTabBar.TabSelectedChanged += (e, k) => 
        { 
            // Merge and save run on a background thread and are not awaited, so switching tabs
            // does not wait for the write.
            Task.Run(() => 
            {
                // Lines are merged only when the material tab has items.
                if (meterialTabPage.ResourceOrderItems != null) 
                { 
                    ResourceOrderHelper.UpdateResourceLines(ApiResourceOrderFull, meterialTabPage.ResourceOrderItems);
                }

                ResourceOrderHelper.WriteToFolder(ApiResourceOrderFull);
            });
        };
    }

    protected override void OnAppearing()
    {
        albelioTabBar.OnAppearing();
    }

    private async void closeButtonPressed(object sender, EventArgs args)
    {
        // The alert only informs the user; the order is still saved and the page still closes.
        if (string.IsNullOrWhiteSpace(ApiResourceOrderFull.Order.Contact_Name) || 
                string.IsNullOrWhiteSpace(ApiResourceOrderFull.Order.Contact_Name) || 
                string.IsNullOrWhiteSpace(ApiResourceOrderFull.Order.Contact_No) || 
                string.IsNullOrWhiteSpace(ApiResourceOrderFull.Order.Destination_Adress) || 
                string.IsNullOrWhiteSpace(ApiResourceOrderFull.Order.Destination_City) || 
                string.IsNullOrWhiteSpace(ApiResourceOrderFull.Order.Destination_Name))
        {
            await DisplayAlert(AlbelioTranslations.AppResources.FillAllFields, AlbelioTranslations.AppResources.OrderNotFilled, AlbelioTranslations.AppResources.Ok);
        }

        if (meterialTabPage.ResourceOrderItems != null)
        {
            ResourceOrderHelper.UpdateResourceLines(ApiResourceOrderFull, meterialTabPage.ResourceOrderItems);
        }

        // Awaited before popping, so the modal closes only after the write finishes.
        await ResourceOrderHelper.WriteToFolder(ApiResourceOrderFull);
        await Navigation.PopModalAsync(false);
    }

    private async void showOrderPressed(object sender, EventArgs args)
    {
        // Ignores repeated taps while a detail page is open; the field is cleared again when that
        // page disappears.
        if (resourceOrderDetailPage != null) { return; }

        resourceOrderDetailPage = new ResourceOrderDetailPage();
        resourceOrderDetailPage.Disappearing += (e, k) => 
        {
            if (meterialTabPage.ResourceOrderItems != null)
            {
                meterialTabPage.ForceReloadViewModels();
            }

            resourceOrderDetailPage = null;
        }; 
        resourceOrderDetailPage.ApiResourceOrderFull = ApiResourceOrderFull;
        await Navigation.PushModalAsync(resourceOrderDetailPage, true);
    }

    protected override bool OnBackButtonPressed()
    {
        // The hardware back button goes through the same save-and-close path; returning true stops
        // the default navigation, so only closeButtonPressed pops the page.
        closeButtonPressed(null, new EventArgs());
        return true;
    }
}
