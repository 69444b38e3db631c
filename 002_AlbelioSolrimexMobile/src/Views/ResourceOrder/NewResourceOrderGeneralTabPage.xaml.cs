/*
 * Code-behind for the general tab of a new resource order; it edits the ApiResourceOrderFull held
 * in its own bindable property, and the view is its own binding context. The order type picker,
 * the pickup and delivery checkboxes and the service order search page each rewrite the order's
 * destination fields. They fill in fixed default values, "Unknown" texts, or the address of a
 * service order. That address is looked up through ServiceOrderService.Flat on a background task
 * and applied on the main thread. The date and time pickers feed calcBusinessDays to set the
 * Urgent flag, and OnAppearing copies the order's state into the controls once an order is
 * present.
 */
using Albelio.Solrimex.Api;
using Albelio.Solrimex.Mobile.Common;
using Albelio.Solrimex.Mobile.Controls;
using Albelio.Solrimex.Mobile.Pages.ResourceOrders;
using Albelio.Solrimex.Mobile.Services;
using Albelio.Solrimex.Mobile.ViewModels;
using Albelio.Solrimex.MobileMaui;
using AlbelioTranslations;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;

namespace Albelio.Solrimex.Mobile.Views.ResourceOrder

{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NewResourceOrderGeneralTabPage : ContentView, IAlbelioTabPage
    {
        /// <summary>
        /// Set once OnAppearing has found an order, so later calls do not re-select the type or
        /// prefill the contact again.
        /// </summary>
        private bool isAppeared;
        /// <summary>
        /// Non-null while the service order search page is open, which blocks a second push from
        /// repeated taps; the page's Disappearing handler clears it.
        /// </summary>
        private FindServiceOrderPage findServiceOrderPage;

        public NewResourceOrderGeneralTabPage()
        {
            // Binding to itself lets XAML paths resolve against ApiResourceOrderFull and the other
            // members of this view.
            this.BindingContext = this;

            InitializeComponent();

            datePicker.DateSelected += DatePicker_DateSelected;
            timePicker.PropertyChanged += TimePicker_PropertyChanged;

            // Ids are the ResourceOrderType values, which is how the selection handler and
            // OnAppearing match entries to Order_Type.
            orderTypes.Add(new OrderTypeViewModel() { Id = (int)ResourceOrderType.VehicleStock, Title = AppResources.VehicleStock });
            orderTypes.Add(new OrderTypeViewModel() { Id = (int)ResourceOrderType.Project, Title = AppResources.ProjectOrder });
            orderTypes.Add(new OrderTypeViewModel() { Id = (int)ResourceOrderType.VehicleStockProjectUnknown, Title = AppResources.VehicleStockProjectUnknown });
            orderType.ItemsSource = orderTypes;
        }

        /// <summary>
        /// Field initializers run before the constructor body, so this list already exists when the
        /// constructor fills it, even though it is declared below.
        /// </summary>
        List<OrderTypeViewModel> orderTypes = new List<OrderTypeViewModel>();

        private void TimePicker_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(timePicker.Time))
            {
                // Keeps the date part of Prefered_Date and takes hours and minutes from the picker
                // with seconds zeroed; picker 10:30 gives that preferred day at 10:30:00.
                this.ApiResourceOrderFull.Order.Prefered_Before_Time = new DateTime(this.ApiResourceOrderFull.Order.Prefered_Date.Year, this.ApiResourceOrderFull.Order.Prefered_Date.Month, this.ApiResourceOrderFull.Order.Prefered_Date.Day, this.timePicker.Time.Value.Hours, this.timePicker.Time.Value.Minutes, 0);
                // This handler only ever sets Urgent; a later time does not clear it, only
                // DatePicker_DateSelected resets it to false.
                if (calcBusinessDays(DateTime.Now, this.ApiResourceOrderFull.Order.Prefered_Before_Time) < 2)
                {
                    ApiResourceOrderFull.Order.Urgent = true;
                }
                OnPropertyChanged(nameof(ApiResourceOrderFull));
            }
        }

        private void DatePicker_DateSelected(object sender, DateChangedEventArgs e)
        {
            // Only the picker's date is read here to classify urgency; the order's date itself is
            // not written by this handler.
            var selectedDateTime = datePicker.Date.Value;

            if (calcBusinessDays(DateTime.Now, selectedDateTime) < 2)
            {
                // The alert is not awaited, so Urgent is set while it is still on screen.
                App.Current.MainPage.DisplayAlert(AppResources.DeliveryDate, AppResources.DeliveryDateQuestion, AppResources.Ok);

                ApiResourceOrderFull.Order.Urgent = true;
            }
            else
            {
                ApiResourceOrderFull.Order.Urgent = false;
            }
        }

        /// <summary>
        /// The default ApiResourceOrderFull instance is created once at registration, so every view
        /// that never receives an order shares that one object.
        /// </summary>
        public static readonly BindableProperty ApiResourceOrderFullProperty = BindableProperty.Create(
            nameof(ApiResourceOrderFull),
            typeof(ApiResourceOrderFull),
            typeof(NewResourceOrderGeneralTabPage),
            new ApiResourceOrderFull(), BindingMode.OneWay);

        public ApiResourceOrderFull ApiResourceOrderFull
        {
            get => (ApiResourceOrderFull)GetValue(ApiResourceOrderFullProperty);
            set => SetValue(ApiResourceOrderFullProperty, value);
        }

        private void orderType_SelectedIndexChanged(object sender, EventArgs e)
        {
            var selectedOrderType = (OrderTypeViewModel)this.orderType.SelectedItem;

            // Re-selecting the order's current type leaves the destination untouched, which also
            // makes a preselection matching Order_Type a no-op.
            if (this.ApiResourceOrderFull.Order.Order_Type != selectedOrderType.Id)
            {
                if (selectedOrderType.Id == (int)ResourceOrderType.VehicleStock)
                {
                    this.ApiResourceOrderFull.Order.Order_Type = (int)ResourceOrderType.VehicleStock;
                    this.ApiResourceOrderFull.Order.Destination_Name = AppResources.DefaultDestinationName;
                    this.ApiResourceOrderFull.Order.Destination_Adress = "Example Street 1";
                    this.ApiResourceOrderFull.Order.Destination_Code = "1000AA";
                    this.ApiResourceOrderFull.Order.Destination_City = "Exampletown";
                }
                if (selectedOrderType.Id == (int)ResourceOrderType.Project)
                {
                    if (!string.IsNullOrWhiteSpace(this.ApiResourceOrderFull.Order.Service_Order_No))
                    {
                        // The lookup runs on a pool thread and only the field writes are
                        // marshalled to the main thread; Order_Type below is set before it
                        // completes, and if nothing matches, the destination is left as it was.
                        Task.Run(async () =>
                        {
                            var result = await ServiceOrderService.Flat();

                            if (result != null)
                            {
                                var so = result.Find(x => x.No == this.ApiResourceOrderFull.Order.Service_Order_No);
                                if (so != null)
                                {
                                    MainThread.BeginInvokeOnMainThread(() =>
                                    {
                                        this.ApiResourceOrderFull.Order.Destination_Name = so.No;
                                        this.ApiResourceOrderFull.Order.Destination_Adress = so.Address;
                                        this.ApiResourceOrderFull.Order.Destination_Code = so.Post_Code;
                                        this.ApiResourceOrderFull.Order.Destination_City = so.City;
                                        // The order object is mutated in place, so raising the
                                        // change for ApiResourceOrderFull is what makes bindings
                                        // re-read its fields.
                                        this.OnPropertyChanged(nameof(ApiResourceOrderFull));
                                    });
                                }
                            }
                        });
                    }
                    else
                    {
                        this.ApiResourceOrderFull.Order.Destination_Name = AppResources.DefaultDestinationName;
                        this.ApiResourceOrderFull.Order.Destination_Adress = "Example Street 1";
                        this.ApiResourceOrderFull.Order.Destination_Code = "1000AA";
                        this.ApiResourceOrderFull.Order.Destination_City = "Exampletown";
                        this.OnPropertyChanged(nameof(ApiResourceOrderFull));
                    }
                }
                if (selectedOrderType.Id == (int)ResourceOrderType.VehicleStockProjectUnknown)
                {
                    this.ApiResourceOrderFull.Order.Destination_Name = AppResources.Unknown;
                    this.ApiResourceOrderFull.Order.Destination_Adress = AppResources.Unknown;
                    this.ApiResourceOrderFull.Order.Destination_Code = AppResources.Unknown;
                    this.ApiResourceOrderFull.Order.Destination_City = AppResources.Unknown;
                    this.OnPropertyChanged(nameof(ApiResourceOrderFull));
                    // Unknown orders have no address to show, so the address row is collapsed;
                    // every other type restores it with automatic height.
                    this.addressRow.Height = new Microsoft.Maui.GridLength(0);
                }
                else
                {
                    this.addressRow.Height = new Microsoft.Maui.GridLength(140, Microsoft.Maui.GridUnitType.Auto);
                }

                this.ApiResourceOrderFull.Order.Order_Type = selectedOrderType.Id;
                OnPropertyChanged(nameof(ApiResourceOrderFull));
            }
        }

        private static double calcBusinessDays(DateTime startD, DateTime endD)
        {
            // Counts weekdays with both ends included. Monday 09:00 to Wednesday 09:00: 2 days × 5
            // = 10, minus (1 − 3) × 2 gives 14, /7 = 2, +1 = 3. Monday 15:00 to Tuesday 00:00
            // gives 1 + (1.875 + 2) / 7 ≈ 1.55, so a same- or next-day deadline falls below the
            // threshold of 2.
            double calcBusinessDays =
                1 + ((endD - startD).TotalDays * 5 -
                ((int)startD.DayOfWeek - (int)endD.DayOfWeek) * 2) / 7;

            // Friday to Saturday yields 2 from the formula, and this drops it to 1, so a Saturday
            // deadline after a Friday order counts as urgent.
            if (endD.DayOfWeek == DayOfWeek.Saturday) calcBusinessDays--;
            if (startD.DayOfWeek == DayOfWeek.Sunday) calcBusinessDays--;

            return calcBusinessDays;
        }

        new public void OnAppearing()
        {
            // If no order is set yet, isAppeared stays false, so a later call tries again.
            if (isAppeared) return;
            if (ApiResourceOrderFull != null)
            {
                isAppeared = true;

                // Find returns null when Order_Type matches none of the three entries, leaving the
                // picker without a selection.
                this.orderType.SelectedItem = this.orderTypes.Find(x => x.Id == this.ApiResourceOrderFull.Order.Order_Type);

                // Defaults come from the signed-in user only while no contact name exists; the
                // phone is copied under the same condition, so an existing name keeps its existing
                // number.
                if (string.IsNullOrWhiteSpace(this.ApiResourceOrderFull.Order.Contact_Name))
                {
                    if (!string.IsNullOrWhiteSpace(App.CurrentAuthenticationResult.Name))
                    {
                        this.ApiResourceOrderFull.Order.Contact_Name = App.CurrentAuthenticationResult.Name;
                    }

                    if (!string.IsNullOrWhiteSpace(App.CurrentAuthenticationResult.Phone))
                    {
                        this.ApiResourceOrderFull.Order.Contact_No = App.CurrentAuthenticationResult.Phone;
                    }

                    OnPropertyChanged(nameof(ApiResourceOrderFull));
                }

                // A stored time counts as set only when its hour is above 0, so a deadline such as
                // 00:45 keeps the label shown. Setting timePicker.Time raises
                // TimePicker_PropertyChanged, which rebuilds Prefered_Before_Time from
                // Prefered_Date and may set Urgent.
                if (this.ApiResourceOrderFull.Order.Prefered_Before_Time.Hour > 0)
                {
                    this.timePicker.Time = this.ApiResourceOrderFull.Order.Prefered_Before_Time.TimeOfDay;
                    this.timePicker.IsVisible = true;
                    timeLabel.IsVisible = false;
                }

                // A DestinationType other than 0 or 1 ticks neither box.
                if (this.ApiResourceOrderFull.Order.DestinationType == 0)
                {
                    pickupCheckbox.IsChecked = true; // Pickup
                }
                else if (this.ApiResourceOrderFull.Order.DestinationType == 1)
                {
                    deliveryCheckbox.IsChecked = true; // Send to delivery address
                }

                // The "Unknown" texts are rewritten on every first appearance, overriding whatever
                // destination the order carried.
                if (this.ApiResourceOrderFull.Order.Order_Type == (int)ResourceOrderType.VehicleStockProjectUnknown)
                {
                    this.ApiResourceOrderFull.Order.Destination_Name = AppResources.Unknown;
                    this.ApiResourceOrderFull.Order.Destination_Adress = AppResources.Unknown;
                    this.ApiResourceOrderFull.Order.Destination_Code = AppResources.Unknown;
                    this.ApiResourceOrderFull.Order.Destination_City = AppResources.Unknown;
                    this.addressRow.Height = new Microsoft.Maui.GridLength(0);
                    OnPropertyChanged(nameof(ApiResourceOrderFull));
                }
                else
                {
                    this.addressRow.Height = new Microsoft.Maui.GridLength(0, Microsoft.Maui.GridUnitType.Auto);
                }
            }
        }

        private async void chooseSoPressed(object sender, TappedEventArgs tappedEventArgs)
        {
            if (findServiceOrderPage != null) return;
            // Only project orders can be linked to a service order; other types get an explanatory
            // alert instead of the search page.
            if (this.ApiResourceOrderFull.Order.Order_Type == (int)ResourceOrderType.Project)
            {
                findServiceOrderPage = new FindServiceOrderPage();
                findServiceOrderPage.Disappearing += (object e, EventArgs k) =>
                {
                    // A service order is taken only when its Actual_Reference_Point is below 70.
                    // The else branch also runs when the search page closes with nothing selected,
                    // so backing out shows the same alert.
                    if (findServiceOrderPage.SelectedApiServiceOrder != null && findServiceOrderPage.SelectedApiServiceOrder.Actual_Reference_Point < 70)
                    {
                        this.soLabel.Text = findServiceOrderPage.SelectedApiServiceOrder.No;
                        this.ApiResourceOrderFull.Order.Service_Order_No = findServiceOrderPage.SelectedApiServiceOrder.No;

                        // Automatic select send to delivery address on service order selection;
                        // pickup is unticked first, as its tick keeps delivery unticked.
                        pickupCheckbox.IsChecked = false;
                        // Ticking delivery sets DestinationType to 1 through its handler when that
                        // handler is attached; that handler starts a lookup that later writes
                        // these same service order fields again.
                        deliveryCheckbox.IsChecked = true;
                        this.ApiResourceOrderFull.Order.Destination_Name = findServiceOrderPage.SelectedApiServiceOrder.No;
                        this.ApiResourceOrderFull.Order.Destination_Name = soLabel.Text;
                        this.ApiResourceOrderFull.Order.Destination_Adress = findServiceOrderPage.SelectedApiServiceOrder.Address;
                        this.ApiResourceOrderFull.Order.Destination_Code = findServiceOrderPage.SelectedApiServiceOrder.Post_Code;
                        this.ApiResourceOrderFull.Order.Destination_City = findServiceOrderPage.SelectedApiServiceOrder.City;
                        OnPropertyChanged(nameof(ApiResourceOrderFull));
                    }
                    else
                    {
                        App.Current.MainPage.DisplayAlert(AppResources.NotPossible, AppResources.ItIsNoLongerPossibleToOrderOnThisProject, AppResources.Ok);
                    }
                    // Cleared on every close so the next tap can open a fresh search page.
                    findServiceOrderPage = null;
                };
                await this.Navigation.PushAsync(findServiceOrderPage);
            }
            else
            {
                await App.Current.MainPage.DisplayAlert(AppResources.Project, AppResources.ServiceOrderOnlyOnProjectOrder, AppResources.Ok);
            }
        }

        private async void setTimePressed(object sender, EventArgs args)
        {
            // A yes only reveals the picker; the order changes once the picker's Time changes.
            bool answer = await App.Current.MainPage.DisplayAlert(AppResources.DeliveryTime, AppResources.SetDeliveryTimeQuestion, AppResources.Yes, AppResources.No);
            if (answer)
            {
                timeLabel.IsVisible = false;
                timePicker.IsVisible = true;
            }
        }

        private void pickupCheckbox_CheckedChanged(object sender, CheckedChangedEventArgs e)
        {
            // Only ticking acts; unticking leaves DestinationType and the destination fields as
            // they are.
            if (e.Value)
            {
                this.ApiResourceOrderFull.Order.DestinationType = 0; // Pickup
                this.ApiResourceOrderFull.Order.Destination_Name = AppResources.DefaultDestinationName;
                this.ApiResourceOrderFull.Order.Destination_Adress = "Example Street 1";
                this.ApiResourceOrderFull.Order.Destination_Code = "1000AA";
                this.ApiResourceOrderFull.Order.Destination_City = "Exampletown";
                OnPropertyChanged(nameof(ApiResourceOrderFull));
            }
        }

        private void deliveryCheckbox_CheckedChanged(object sender, CheckedChangedEventArgs e)
        {
            if (e.Value)
            {
                this.ApiResourceOrderFull.Order.DestinationType = 1; // Send to delivery address

                // If Flat returns null or no service order matches Service_Order_No, for example
                // when none has been chosen yet, the destination keeps its previous values and no
                // change is raised for the new DestinationType.
                Task.Run(async () =>
                {
                    var result = await ServiceOrderService.Flat();

                    if (result != null)
                    {
                        var so = result.Find(x => x.No == this.ApiResourceOrderFull.Order.Service_Order_No);
                        if (so != null)
                        {
                            MainThread.BeginInvokeOnMainThread(() =>
                            {
                                this.ApiResourceOrderFull.Order.Destination_Name = so.No;
                                this.ApiResourceOrderFull.Order.Destination_Adress = so.Address;
                                this.ApiResourceOrderFull.Order.Destination_Code = so.Post_Code;
                                this.ApiResourceOrderFull.Order.Destination_City = so.City;
                                this.OnPropertyChanged(nameof(ApiResourceOrderFull));
                            });
                        }
                    }
                });
            }
        }
    }
}
