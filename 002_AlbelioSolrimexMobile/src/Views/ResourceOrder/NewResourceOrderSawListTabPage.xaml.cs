/*
 * Shows the saw lines of the bound resource order in a list and lets the user add, edit or remove
 * them through a modal edit page. OnAppearing rebuilds the list from the order's Lines, and the
 * add and remove paths call it again to refresh the list. The editResourceOrderSawPage field holds
 * the open edit page, so a second modal is not pushed while one is showing, and it is cleared when
 * that page disappears.
 */
using Albelio.Solrimex.Api;
using Albelio.Solrimex.Mobile.Pages.ResourceOrders;
using System;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;
using Albelio.Solrimex.Mobile.Controls;
using Microsoft.Maui;

namespace Albelio.Solrimex.Mobile.Views.ResourceOrder;

using AlbelioTranslations;

public partial class NewResourceOrderSawListTabPage : Microsoft.Maui.Controls.ContentView, IAlbelioTabPage
{
    #region Fields 

    private EditResourceOrderSawPage editResourceOrderSawPage;

    #endregion

    #region Constructors 

    public NewResourceOrderSawListTabPage()
    {
        InitializeComponent();
    }

    #endregion

    #region Public methods

    public void OnAppearing()
    {
        // Only lines whose Order_Type is exactly "ZAGEN" are shown, and null or blank types are
        // skipped first. FindAll returns a new list, so later changes to Lines appear only after
        // this runs again.
        listView.ItemsSource = ApiResourceOrderFull.Lines.FindAll(x => !string.IsNullOrWhiteSpace(x.Order_Type) && x.Order_Type.Equals("ZAGEN"));
    }

    #endregion

    #region Public properties

    /// <summary>
    /// Each instance defaults to an empty new ApiResourceOrderFull, and the binding is two-way.
    /// </summary>
    public static readonly BindableProperty ApiResourceOrderFullProperty = BindableProperty.Create(
        nameof(ApiResourceOrderFull), typeof(ApiResourceOrderFull), typeof(NewResourceOrderSawListTabPage), new ApiResourceOrderFull(), BindingMode.TwoWay);

    public ApiResourceOrderFull ApiResourceOrderFull
    {
        get { return (ApiResourceOrderFull)GetValue(ApiResourceOrderFullProperty); }
        set { SetValue(ApiResourceOrderFullProperty, value); }
    }

    #endregion

    #region Private methods 

    private void addPressed(object sender, EventArgs e)
    {
        // Only project orders can get new saw lines. Other order types show an alert and stop.
        if (ApiResourceOrderFull.Order.Order_Type != (int)ResourceOrderType.Project)
        {
            Application.Current.MainPage.DisplayAlert(AppResources.VehicleStock, AppResources.CreateOrderForSawArticles, AppResources.Ok);
            return;
        }

        // A page that is already open blocks a second push, for example from a double tap.
        if (editResourceOrderSawPage != null)
            return;

        editResourceOrderSawPage = new EditResourceOrderSawPage();
        editResourceOrderSawPage.ApiResourceOrderFull = this.ApiResourceOrderFull;
        // The new line is typed "ZAGEN" so that the filter shows it, and it gets a fresh key that
        // remove matches on.
        editResourceOrderSawPage.ApiResourceLines = new ApiResourceLines()
        {
            Order_Type = "ZAGEN",
            Key = Guid.NewGuid().ToString("N")
        };
        editResourceOrderSawPage.Disappearing += (s, k) =>
        {
            editResourceOrderSawPage = null;
            // Refreshes the list so that lines added in the edit page appear.
            this.OnAppearing();
            return;
        };
        Navigation.PushModalAsync(editResourceOrderSawPage);
    }

    private void editPressed(object sender, EventArgs e)
    {
        if (editResourceOrderSawPage != null || listView.SelectedItem == null)
            return;

        editResourceOrderSawPage = new EditResourceOrderSawPage();
        editResourceOrderSawPage.ApiResourceOrderFull = this.ApiResourceOrderFull;
        editResourceOrderSawPage.ApiResourceLines = (ApiResourceLines)listView.SelectedItem;
        // Unlike add, closing this page does not refresh the list.
        editResourceOrderSawPage.Disappearing += (l, k) =>
        {
            editResourceOrderSawPage = null;
            return;
        };
        Navigation.PushModalAsync(editResourceOrderSawPage);
    }

    private async void removePressed(object sender, EventArgs e)
    {
        if (listView.SelectedItem != null)
        {
            ApiResourceLines l = (ApiResourceLines)listView.SelectedItem;
            if (await Application.Current.MainPage.DisplayAlert(AppResources.AreYouSure, AppResources.RemoveProductQuestion, AppResources.Yes, AppResources.No))
            {
                // Removes every line that shares the selected line's key, then rebinds the
                // filtered list.
                ApiResourceOrderFull.Lines.RemoveAll(x => x.Key == l.Key);
                listView.ItemsSource = null;
                OnAppearing();
            }
        }
    }
    #endregion
}
