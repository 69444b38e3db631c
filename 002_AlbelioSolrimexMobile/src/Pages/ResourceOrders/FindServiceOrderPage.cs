/*
 * Lets the user pick a service order, showing their own orders first and live search results once
 * they type. OnAppearing loads the user's orders in the background, shows them on the main thread,
 * then starts the polling search task if it has not been started yet. The polling loop compares
 * the entry text with lastTerm so an unchanged term is not searched twice, and hands every list
 * update to the main thread. Cancel clears the selection before leaving. Confirm asks the user
 * first and leaves SelectedApiServiceOrder set.
 */
using Albelio.Solrimex.Mobile.Services;
using Albelio.Solrimex.Api;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Storage;
using Albelio.Solrimex.Mobile.Common;
using Albelio.Solrimex.Mobile.Controls;
using Microsoft.Maui.Graphics;

namespace Albelio.Solrimex.Mobile.Pages.ResourceOrders;

public partial class FindServiceOrderPage : ContentPage
{
    /// <summary>
    /// Cleared by both buttons so the polling loop ends at its next check.
    /// </summary>
    private bool search = true;
    /// <summary>
    /// Holds the last searched text; resetting it on an empty entry means retyping the same term,
    /// for example "AB", searches again.
    /// </summary>
    private string lastTerm = "";
    private Task searchTask;
    /// <summary>
    /// Null until the load in OnAppearing finishes, so an empty entry shows an empty list until
    /// then.
    /// </summary>
    private List<ApiServiceOrder> myServiceOrders;
    private CancellationTokenSource tokenSource = new CancellationTokenSource();
    private CancellationToken token;

    public ApiServiceOrder? SelectedApiServiceOrder { get; set; }
    
    public FindServiceOrderPage()
    {
        InitializeComponent();
        token = tokenSource.Token;
        // Polls the entry every 800 ms and runs until search is false or the page has left the
        // navigation stack, as it does after a system back gesture. The token only keeps the
        // task from starting if it is cancelled before Start.
        searchTask = new Task(async () =>
        {
            while (search && Navigation.NavigationStack.Contains(this))
            {
                await Task.Delay(800);
                if (searchEntry.Text != null)
                {
                    // A pause with the same non-empty text does nothing, which avoids repeat
                    // FlatSearch calls every 800 ms.
                    if (searchEntry.Text.Length > 0 && searchEntry.Text != lastTerm)
                    {
                        lastTerm = searchEntry.Text;
                        var serviceOrders =
                            await ServiceOrderService.FlatSearch(searchEntry.Text);

                        MainThread.BeginInvokeOnMainThread(() =>
                        {
                            serviceOrdersListView.ItemsSource = serviceOrders;
                        });
                    }
                    else if (searchEntry.Text.Length == 0)
                    {
                        lastTerm = "";
                        MainThread.BeginInvokeOnMainThread(() =>
                        {
                            if (myServiceOrders != null)
                            {
                                serviceOrdersListView.ItemsSource = myServiceOrders;
                            }
                            else
                                serviceOrdersListView.ItemsSource = new List<ApiServiceOrder>();
                        });
                    }
                }
            }
        }, token);
    }

    protected override void OnAppearing()
    {
        if (searchTask.Status != TaskStatus.Running)
        {
            var task = Task.Run(async () =>
            {
                // Reloaded on every appearance, so returning to the page refreshes the user's own
                // orders.
                myServiceOrders = await ServiceOrderService.Flat();
                MainThread.BeginInvokeOnMainThread(() =>
                {
                    serviceOrdersListView.ItemsSource = myServiceOrders;
                    // Start throws on a task that is not in the Created state, so this check keeps
                    // repeat appearances from starting it twice.
                    if (searchTask.Status == TaskStatus.Created)
                        searchTask.Start();
                });
            });
        }
    }

    async void Handle_ItemSelected(object? sender,	SelectedItemChangedEventArgs e)
    {
        // The as cast yields null on deselection or on any item that is not an ApiServiceOrder.
        SelectedApiServiceOrder = e.SelectedItem as ApiServiceOrder;
    }
    
    async void cancel_Pressed(System.Object sender, System.EventArgs e)
    {
        search = false;
        tokenSource.Cancel();
        SelectedApiServiceOrder = null;
        await Navigation.PopAsync(true);
    }
    
    async void success_Pressed(System.Object sender, System.EventArgs e)
    {
        if (SelectedApiServiceOrder != null)
        {
            // The {ServiceOrder} placeholder in the translated question is replaced with the
            // selected order's No.
            if (await Application.Current.MainPage.DisplayAlert(AlbelioTranslations.AppResources.AreYouSure,
                    AlbelioTranslations.AppResources.UseServiceOrderQuestion.Replace("{ServiceOrder}",
                        SelectedApiServiceOrder.No), AlbelioTranslations.AppResources.Yes,
                    AlbelioTranslations.AppResources.No))
            {
                search = false;
                tokenSource.Cancel();
                await Navigation.PopAsync(true);
            }
        }
        else
        {
            // With nothing selected the page stays open after the alert.
            await Application.Current.MainPage.DisplayAlert(AlbelioTranslations.AppResources.SelectServiceOrder, AlbelioTranslations.AppResources.SelectServiceOrderFirst, AlbelioTranslations.AppResources.Ok);
        }
    }
}
