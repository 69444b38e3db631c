/*
 * Shows a two-week agenda of work orders grouped by weekday. Each time the page appears,
 * LoadAgenda runs on a background thread, gets work orders and non-working days from the services,
 * turns each created order into one copy per working day it spans, and groups those copies by
 * date. The list is then replaced on the main thread. The open button pushes a detail page for the
 * selected copy.
 */
using Albelio.Solrimex.MobileMaui;
using Albelio.Solrimex.Api;
using Albelio.Solrimex.Mobile.Common;
using Albelio.Solrimex.Mobile.Controls;
using Albelio.Solrimex.Mobile.Services;
using AlbelioTranslations;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;


namespace Albelio.Solrimex.Mobile.Pages.Workorders;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class WorkOrdersDashboardPage : ContentPage
{
    public WorkOrdersDashboardPage()
    {
        // Bindings in the XAML resolve against the page's own members.
        BindingContext = this;

        InitializeComponent();
    }

    protected override void OnAppearing()
    {
        // Loads off the UI thread, so the agenda is rebuilt on every appearance.
        Task.Run(async () =>
        {
            LoadAgenda();
        });
    }

    public async void LoadAgenda()
    {
#pragma warning disable CS8604 // Possible null reference argument.
        Tuple<DateTime, DateTime> startAndFinish = LinqRecursiveHelper.GetWeekDates(DateTime.Now);
        List<ApiWorkOrder> apiModels = await WorkOrdersService.All();
        List<ApiNonWorking> nonWorkingDays = await NonWorkingService.All();
#pragma warning restore CS8604 // Possible null reference argument.

        if (apiModels is not null)
        {
            // Find all dates the workorders
            List<ApiWorkOrder> newApiWorkOrders = new();
            // Orders whose reference point is below OrderCreated_D are never expanded, so they
            // never appear in the agenda.
            List<ApiWorkOrder> createdWorkOrders = apiModels.FindAll(x => x.Actual_Reference_Point >= (int)WorkOrderReferencePointEnum.OrderCreated_D);
            foreach (var apiWorkOrder in createdWorkOrders)
            {
                // The duration is split into blocks of 8 and rounded up. For example, 12 gives
                // 1.5, which becomes 2 day copies, and 8 gives exactly 1.
                decimal daysAmount = Math.Ceiling(apiWorkOrder.Duration_Time / 8);
                DateTime startDate = apiWorkOrder.Starting_Date_Time;

                for (int i = 0; i < daysAmount; i++)
                {
                    // A non-working day moves the date forward once. This runs before the weekend
                    // check, so a holiday on Friday lands on Monday.
                    if (nonWorkingDays.Find(x => x.Date.Date == startDate.Date) is not null)
                    {
                        startDate = startDate.AddDays(1);
                    }

                    // Saturday jumps two days and Sunday one, so both land on Monday.
                    if (startDate.DayOfWeek == DayOfWeek.Saturday)
                    {
                        startDate = startDate.AddDays(2);
                    }
                    else if (startDate.DayOfWeek == DayOfWeek.Sunday)
                    {
                        startDate = startDate.AddDays(1);
                    }

                    // Copies outside the window are dropped but still use up one day of the
                    // duration. The window runs from the week's first date to 14 days after its
                    // last date.
                    if ((startDate.Date >= startAndFinish.Item1.Date) && (startDate.Date <= startAndFinish.Item2.Date.AddDays(14)))
                    {
                        // Create work orders per day
                        ApiWorkOrder newApiWorkOrder = new();
                        // The copy takes every mapped field from the source order. Only the date
                        // is then replaced, and AddDays keeps the original time of day.
                        MapperInstance.Instance.Mapper.Map(apiWorkOrder, newApiWorkOrder);
                        newApiWorkOrder.Starting_Date_Time = startDate;
                        newApiWorkOrders.Add(newApiWorkOrder);
                    }

                    // Moves to the next day for the next block of duration.
                    startDate = startDate.AddDays(1);
                }
            }

            // Fill two week items
            List<Grouping<DateTime, ApiWorkOrder>> dayItems = new();


            for (int i = 0; i < 14; i++)
            {
                // Exclude weekends
                DateTime dayTime = startAndFinish.Item1.AddDays(i);
                // Only weekdays get a group, and a weekday with no orders still gets an empty one.
                if ((dayTime.DayOfWeek >= DayOfWeek.Monday) && (dayTime.DayOfWeek <= DayOfWeek.Friday))
                {
                    List<ApiWorkOrder> filterfItems = new();
                    // Copies on a day are ordered by their time of day.
                    filterfItems.AddRange(newApiWorkOrders.FindAll(x => x.Starting_Date_Time.Date == dayTime.Date).OrderBy(x => x.Starting_Date_Time));

                    dayItems.Add(new Grouping<DateTime, ApiWorkOrder>(dayTime, filterfItems));
                }
            }

            // Load the item collection
            MainThread.BeginInvokeOnMainThread(() =>
            {
                agendaItemsListView.IsRefreshing = true;
                // The source is cleared first so the list drops the old groups before taking the
                // new ones.
                agendaItemsListView.ItemsSource = null;
                agendaItemsListView.ItemsSource = dayItems;
                agendaItemsListView.IsRefreshing = false;

                if ((dayItems is not null) && (dayItems.Count > 0))
                {
                    agendaItemsListView.ScrollTo(dayItems[0], ScrollToPosition.Center, true);
                }

                // Runs only after a load that returned work orders.
                albelioHeader.EnableSyncButton();
            });
        }
    }

    private void openButton_Pressed(object sender, EventArgs e)
    {
        if (agendaItemsListView.SelectedItem != null)
        {
            ApiWorkOrder apiModel = (ApiWorkOrder)agendaItemsListView.SelectedItem;

            // The same threshold used for expansion decides between opening details and showing
            // the not-ready alert.
            if (apiModel.Actual_Reference_Point >= (int)WorkOrderReferencePointEnum.OrderCreated_D)
            {
                WorkOrderDetailPage page = new();
                page.ApiWorkOrder = apiModel;
                Navigation.PushAsync(page);
            }
            else
            {
                App.Current.MainPage.DisplayAlert(AppResources.WorkOrder, AppResources.WorkOrderIsNotReady, AppResources.Ok);
            }
        }
    }
}
