/*
 * Shows the order's special-article lines ("SPECIALS") in a list and lets the user add, edit or
 * remove them. Add and edit open a modal edit page that works on the same order object. When that
 * page disappears, the list is rebuilt through OnAppearing and the page field is cleared. The
 * field also blocks a second page from opening while one is already shown.
 */
using Albelio.Solrimex.Api;
using Albelio.Solrimex.Mobile.Controls;
using Albelio.Solrimex.Mobile.Pages.ResourceOrders;
using AlbelioTranslations;

namespace Albelio.Solrimex.Mobile.Views.ResourceOrder;

public partial class NewResourceOrderSpecialTabView : ContentView, IAlbelioTabPage
{
    /// <summary>
    /// The default is one instance created once in the static initializer, so views without a bound
    /// value share it.
    /// </summary>
    public static readonly BindableProperty ApiResourceOrderFullProperty =
        BindableProperty.Create("ApiResourceOrderFull", typeof(ApiResourceOrderFull),
            typeof(NewResourceOrderSpecialTabView), new ApiResourceOrderFull(), BindingMode.TwoWay);

    private EditResourceOrderSpecialPage editResourceOrderSpecialPage;

    public NewResourceOrderSpecialTabView()
    {
        // Set before InitializeComponent so the XAML bindings resolve against this view's own
        // properties.
        BindingContext = this;
        InitializeComponent();
    }

    public void OnAppearing()
    {
        // Pictures are looked up under AppDataDirectory/AlbelioCache/resourceorders/<order
        // GuidString>.
        var cachePath = FileSystem.AppDataDirectory + "/AlbelioCache/resourceorders/" + ApiResourceOrderFull.Order.GuidString;

        foreach (var l in ApiResourceOrderFull.Lines)
            if (!string.IsNullOrWhiteSpace(l.Special_Picture_Path))
                l.FullImagePath = Path.Combine(cachePath, l.Special_Picture_Path);

        MainThread.BeginInvokeOnMainThread(() =>
        {
            listView.SelectedItem = null;
            // FindAll builds a new list, so later changes to Lines show only after OnAppearing
            // runs again.
            listView.ItemsSource =
                ApiResourceOrderFull.Lines.FindAll(x =>
                    !string.IsNullOrWhiteSpace(x.Order_Type) && x.Order_Type.Equals("SPECIALS"));
        });
    }

    public ApiResourceOrderFull ApiResourceOrderFull
    {
        get => (ApiResourceOrderFull) GetValue(ApiResourceOrderFullProperty);
        set => SetValue(ApiResourceOrderFullProperty, value);
    }

    private void addPressed(object sender, EventArgs e)
    {
        // Special articles can only be added to project orders; any other order type gets an alert
        // and returns.
        if (ApiResourceOrderFull.Order.Order_Type != (int)ResourceOrderType.Project)
        {
            Application.Current.MainPage.DisplayAlert(AppResources.VehicleStock,
                AppResources.CreateOrderForSpecialArticles, AppResources.Ok);
            return;
        }

        if (editResourceOrderSpecialPage != null) return;

        editResourceOrderSpecialPage = new EditResourceOrderSpecialPage();
        editResourceOrderSpecialPage.ApiResourceOrderFull = ApiResourceOrderFull;
        editResourceOrderSpecialPage.ApiResourceLines = new ApiResourceLines();
        editResourceOrderSpecialPage.ApiResourceLines.Order_Type = "SPECIALS";
        // The key is 32 hex digits without hyphens, and removal matches lines by it.
        editResourceOrderSpecialPage.ApiResourceLines.Key = Guid.NewGuid().ToString("N");

        editResourceOrderSpecialPage.Disappearing += (s, k) =>
        {
            // The source is cleared before OnAppearing assigns the refiltered list from the
            // current Lines.
            listView.ItemsSource = null;
            OnAppearing();
            editResourceOrderSpecialPage = null;
        };

        Navigation.PushModalAsync(editResourceOrderSpecialPage);
    }

    private void editPressed(object sender, EventArgs e)
    {
        if (listView.SelectedItem != null)
        {
            if (editResourceOrderSpecialPage != null) return;

            editResourceOrderSpecialPage = new EditResourceOrderSpecialPage();
            editResourceOrderSpecialPage.ApiResourceOrderFull = ApiResourceOrderFull;
            editResourceOrderSpecialPage.ApiResourceLines = (ApiResourceLines) listView.SelectedItem;

            editResourceOrderSpecialPage.Disappearing += (l, k) =>
            {
                listView.ItemsSource = null;
                OnAppearing();
                editResourceOrderSpecialPage = null;
            };

            // The edit page opens without animation, while the add page opens animated.
            Navigation.PushModalAsync(editResourceOrderSpecialPage, false);
        }
    }

    private async void removePressed(object sender, EventArgs e)
    {
        if (listView.SelectedItem != null)
        {
            var l = (ApiResourceLines) listView.SelectedItem;

            if (await Application.Current.MainPage.DisplayAlert(AppResources.AreYouSure,
                    AppResources.RemoveProductQuestion, AppResources.Yes, AppResources.No))
            {
                // Every line with the selected line's key is removed, not only the selected
                // object.
                ApiResourceOrderFull.Lines.RemoveAll(x => x.Key == l.Key);
                listView.ItemsSource = null;
                OnAppearing();
            }
        }
    }
}
