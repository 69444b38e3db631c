/*
 * Shows resource orders in one of two modes: ToSend lists orders stored on the device, and History
 * lists orders fetched from the server, highest order number first. OnAppearing loads the list on
 * a background task and rebinds it on the main thread, with isAppearing keeping loads from
 * overlapping. The editor and search pages are kept in fields while open, and their Disappearing
 * handlers clear the field and refresh the list. Sending checks an order, uploads its photos from
 * the order's cache folder, submits it, and on success removes the local copy.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Albelio.Solrimex.Api;
using Albelio.Solrimex.Mobile.Api;
using Albelio.Solrimex.Mobile.Common;
using Albelio.Solrimex.Mobile.Controls;
using Albelio.Solrimex.Mobile.Helpers;
using Albelio.Solrimex.Mobile.Pages.ResourceOrders;
using Albelio.Solrimex.Mobile.Services;
using AlbelioTranslations;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Storage;

namespace Albelio.Solrimex.Mobile.Views.ResourceOrder;

public partial class ResourceOrdersTabView : ContentView, IAlbelioTabPage
{
    /// <summary>
    /// The list currently bound to listView; it is written from the background load task and from
    /// event handlers, and may be null after a failed or empty server fetch.
    /// </summary>
    private List<ApiResourceOrderFull> resourceOrders;
    /// <summary>
    /// True while a load is running; OnAppearing returns early while it is set, and it is cleared
    /// only inside main-thread callbacks after the list is rebound.
    /// </summary>
    private bool isAppearing;

    /// <summary>
    /// Non-null while an order editor is open; this blocks a second editor and stops OnAppearing
    /// from reloading under it.
    /// </summary>
    private NewResourceOrderPage newResourceOrderPage;
    private FindServiceOrderPage findServiceOrderPage;

    public ResourceOrdersTabView()
    {
        // Set before InitializeComponent so any XAML bound to OrderView sees ToSend;
        // BindingContext is the view itself, so bindings resolve against its own properties.
        OrderView = ResourceOrderViewType.ToSend;
        BindingContext = this;
        InitializeComponent();
    }

    /// <summary>
    /// Tap handler for a list row; it only acts in ToSend mode, offering to delete the tapped local
    /// order after the user confirms.
    /// </summary>
    private async void gridTabGestureTapped(object sender, EventArgs args)
    {
        var tappedGrid = (Grid)sender;
        var apiResourceOrder = (ApiResourceOrderFull)tappedGrid.BindingContext;
        if (OrderView == ResourceOrderViewType.ToSend)
        {
            var delete = await Application.Current.MainPage.DisplayAlert(AppResources.AreYouSure, AppResources.DeleteOrderAndPhotosQuestion, AppResources.Yes, AppResources.No);
            if (delete)
            {
                ResourceOrderHelper.Remove(apiResourceOrder);
                // The list is reread from local storage after removal; ItemsSource is cleared
                // first so the view rebuilds even if the same list object comes back, since
                // List<T> raises no change events.
                MainThread.BeginInvokeOnMainThread(() =>
                {
                    listView.ItemsSource = null;
                    resourceOrders = ResourceOrderHelper.GetLocalResourceOrders();
                    listView.ItemsSource = resourceOrders;
                });
            }
        }
    }

    public ResourceOrderViewType OrderView { get; set; }

    public void OnAppearing()
    {
        // Skips the reload while a load is running, or while the editor is open, because its
        // Disappearing handler calls OnAppearing again once it closes.
        if (isAppearing)
        {
            return;
        }

        if (newResourceOrderPage != null)
        {
            return;
        }

        isAppearing = true;
        // The load runs off the UI thread; any change to controls is sent back through MainThread.
        _ = Task.Run(async () =>
        {
            try
            {
                switch (OrderView)
                {
                    case ResourceOrderViewType.ToSend:
                        resourceOrders = ResourceOrderHelper.GetLocalResourceOrders();
                        break;
                    case ResourceOrderViewType.History:
                        MainThread.BeginInvokeOnMainThread(() => useButton.Text = AppResources.Search);
                        // When offline the History list becomes empty rather than keeping the
                        // previous results.
                        if (await ApiClient.IsConnectionAvailable())
                        {
                            resourceOrders = await ResourceOrderService.All();
                            if (resourceOrders != null)
                            {
                                // Sorting is by Order.No descending; a null result skips sorting
                                // and leaves ItemsSource null.
                                resourceOrders = resourceOrders.OrderByDescending(x => x.Order.No).ToList();
                            }
                        }
                        else
                        {
                            resourceOrders = new List<ApiResourceOrderFull>();
                        }

                        break;
                }
            }
            catch (Exception)
            {
                // ignored
            }
            finally
            {
                // Runs even if the load threw, so the list is rebound with whatever resourceOrders
                // holds and isAppearing is always released.
                MainThread.BeginInvokeOnMainThread(() =>
                {
                    listView.ItemsSource = null;
                    listView.ItemsSource = resourceOrders;
                    isAppearing = false;
                });
            }
        });
    }

    /// <summary>
    /// One button with two roles: in ToSend it creates an order, in History (where OnAppearing
    /// relabels it Search) it opens the service-order search.
    /// </summary>
    private void addButtonPressed(object sender, EventArgs args)
    {
        switch (OrderView)
        {
            case ResourceOrderViewType.ToSend:
                addResourceOrder();
                break;
            case ResourceOrderViewType.History:
                findSo();
                break;
        }
    }

    /// <summary>
    /// Builds a blank order with default dates and a cache folder, then opens it modally; the guard
    /// stops a second editor opening on a double press.
    /// </summary>
    private void addResourceOrder()
    {
        if (newResourceOrderPage != null)
            return;

        newResourceOrderPage = new NewResourceOrderPage();
        var newApiResourceOrderFull = new ApiResourceOrderFull();
        // The preferred date is two days ahead, pushed two more days if it lands on a weekend: a
        // Thursday gives Saturday, then Monday; a Friday gives Sunday, then Tuesday.
        newApiResourceOrderFull.Order.Prefered_Date = DateTime.Now.AddDays(2);
        if (newApiResourceOrderFull.Order.Prefered_Date.DayOfWeek == DayOfWeek.Sunday || newApiResourceOrderFull.Order.Prefered_Date.DayOfWeek == DayOfWeek.Saturday)
        {
            newApiResourceOrderFull.Order.Prefered_Date = newApiResourceOrderFull.Order.Prefered_Date.AddDays(2);
        }

        // The before-time is midnight at the start of the preferred date.
        newApiResourceOrderFull.Order.Prefered_Before_Time = new DateTime(newApiResourceOrderFull.Order.Prefered_Date.Year, newApiResourceOrderFull.Order.Prefered_Date.Month, newApiResourceOrderFull.Order.Prefered_Date.Day, 0, 0, 0);
        newApiResourceOrderFull.Order.Order_Status_Description = AppResources.NotSent;
        newResourceOrderPage.ApiResourceOrderFull = newApiResourceOrderFull;
        // Per-order folder keyed by the order's GuidString; sendButtonPressed resolves each photo
        // path against this same folder.
        var cacheFolder = FileSystem.AppDataDirectory + "/AlbelioCache/resourceorders/" + newApiResourceOrderFull.Order.GuidString;
        if (!Directory.Exists(cacheFolder))
            Directory.CreateDirectory(cacheFolder);

        // Closing the editor frees the field and reloads, which also picks up an order saved
        // locally by the editor.
        newResourceOrderPage.Disappearing += (e, k) =>
        {
            newResourceOrderPage = null;
            OnAppearing();
        };
        Navigation.PushModalAsync(new NavigationPage(newResourceOrderPage));
    }

    private async void findSo()
    {
        if (findServiceOrderPage != null)
        {
            return;
        }

        findServiceOrderPage = new FindServiceOrderPage();
        // When the search page closes with a selection, the list is replaced by orders found for
        // that service order number; isAppearing is set so OnAppearing does not overwrite these
        // results mid-fetch.
        findServiceOrderPage.Disappearing += async (e, k) =>
        {
            if (findServiceOrderPage.SelectedApiServiceOrder != null)
            {
                isAppearing = true;
                resourceOrders = await ResourceOrderService.FindBySo(findServiceOrderPage.SelectedApiServiceOrder.No);
                MainThread.BeginInvokeOnMainThread(() =>
                {
                    listView.ItemsSource = null;
                    listView.ItemsSource = resourceOrders;
                    isAppearing = false;
                });
            }

            // Cleared whether or not a selection was made, so the search can be opened again.
            findServiceOrderPage = null;
        };

        await Navigation.PushAsync(findServiceOrderPage);
    }

    /// <summary>
    /// ToSend reopens the tapped local order in the editor with the same close-and-reload handler
    /// as a new order; History opens it on a detail page.
    /// </summary>
    private void openButtonPressed(object sender, EventArgs args)
    {
        var button = (Button)sender;
        var apiResourceOrder = (ApiResourceOrderFull)button.BindingContext;
        switch (OrderView)
        {
            case ResourceOrderViewType.ToSend:
                newResourceOrderPage = new NewResourceOrderPage();
                newResourceOrderPage.ApiResourceOrderFull = apiResourceOrder;

                newResourceOrderPage.Disappearing += (e, k) =>
                {
                    newResourceOrderPage = null;
                    OnAppearing();
                };
                Navigation.PushModalAsync(new NavigationPage(newResourceOrderPage));
                break;
            case ResourceOrderViewType.History:
                var detailPage = new ResourceOrderDetailPage();
                detailPage.ApiResourceOrderFull = apiResourceOrder;
                Navigation.PushModalAsync(detailPage);
                break;
        }
    }

    private async void sendButtonPressed(object sender, EventArgs args)
    {
        var button = (Button)sender;
        var apiResourceOrder = (ApiResourceOrderFull)button.BindingContext;
        // Blank contact, destination or address fields stop the send before any network work.
        if (string.IsNullOrWhiteSpace(apiResourceOrder.Order.Contact_Name) ||
            string.IsNullOrWhiteSpace(apiResourceOrder.Order.Contact_Name) ||
            string.IsNullOrWhiteSpace(apiResourceOrder.Order.Contact_No) ||
            string.IsNullOrWhiteSpace(apiResourceOrder.Order.Destination_Adress) ||
            string.IsNullOrWhiteSpace(apiResourceOrder.Order.Destination_City) ||
            string.IsNullOrWhiteSpace(apiResourceOrder.Order.Destination_Name))
        {
            await Application.Current.MainPage.DisplayAlert(AppResources.FillAllFields, AppResources.NotFilledFields, AppResources.Ok);
            return;
        }

        // Only Project-type orders may contain lines of type ZAGEN; any other type with such a
        // line is refused.
        if (apiResourceOrder.Order.Order_Type != (int)ResourceOrderType.Project)
        {
            if (apiResourceOrder.Lines.Any(x => x.Order_Type.Equals("ZAGEN")))
            {
                await Application.Current.MainPage.DisplayAlert(AppResources.Order, AppResources.OrderCanNotContainSawArticles, AppResources.Ok);
                return;
            }
        }

        var send = await Application.Current.MainPage.DisplayAlert(AppResources.AreYouSure, AppResources.SendOrderQuestion, AppResources.Yes, AppResources.No);
        if (send)
        {
            var conn = await ApiClient.IsConnectionAvailable();
            if (conn)
            {
                var cacheFolder = FileSystem.AppDataDirectory + "/AlbelioCache/resourceorders/" + apiResourceOrder.Order.GuidString;
                // Photos are uploaded before the order itself; a line whose file is missing from
                // the cache folder is skipped, but one failed upload aborts the whole send so the
                // order is not submitted without its photos.
                foreach (var line in apiResourceOrder.Lines.FindAll(x => x.Order_Type.Equals("SPECIALS") && !string.IsNullOrWhiteSpace(x.Special_Picture_Path)))
                {
                    var filepath = Path.Combine(cacheFolder, line.Special_Picture_Path);
                    if (File.Exists(filepath))
                    {
                        var postImageResult = await ApiClient.PostResourceOrder(filepath);
                        if (!postImageResult)
                        {
                            await Application.Current.MainPage.DisplayAlert(AppResources.SomethingWentWrong,
                                AppResources.PhotoUploadErrorTryAgain, AppResources.Ok);
                            return;
                        }
                    }
                }

                var result = await ResourceOrderService.Add(apiResourceOrder);
                // Success needs a response that is marked saved and carries a non-blank key;
                // anything else, including null, shows the error alert and keeps the local copy
                // for a retry.
                if (result != null && result.IsSaved && !string.IsNullOrWhiteSpace(result.Order.Key))
                {
                    // The {OrderNumber} placeholder in the message is filled with the number the
                    // server assigned.
                    await Application.Current.MainPage.DisplayAlert(AppResources.ThankYou, AppResources.OrderSent.Replace("{OrderNumber}", result.Order.No), AppResources.Ok);
                    // The local copy is removed only after a confirmed save, then the ToSend list
                    // is reread from local storage.
                    ResourceOrderHelper.Remove(apiResourceOrder);
                    MainThread.BeginInvokeOnMainThread(() =>
                    {
                        listView.ItemsSource = null;
                        resourceOrders = ResourceOrderHelper.GetLocalResourceOrders();
                        listView.ItemsSource = resourceOrders;
                    });
                }
                else
                {
                    await Application.Current.MainPage.DisplayAlert(AppResources.SomethingWentWrong, AppResources.ErrorWhilePlacingOrder, AppResources.Ok);
                }
            }
            else
            {
                await Application.Current.MainPage.DisplayAlert(AppResources.NoConnection, AppResources.NoConnection, AppResources.Ok);
            }
        }
    }
}
