/*
 * Shows the hour lines of one worksheet as tappable list items, totals the regular (non-overtime)
 * hours, and lets the user add, edit or remove lines. The data comes from the bound
 * WorksheetViewModel's HoursLines and from the cost-object list in
 * HoursRepository.Instance.UrenBuitendienst. loadHours rebuilds the whole list from those lines.
 * Every add, edit or remove changes HoursLines, sends "worksheet_ready_for_save" through
 * MessagingCenter with the view model, and then calls loadHours again. OnAppearing only loads the
 * list while it is empty.
 */
using Albelio.Solrimex.MobileMaui;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

using AlbelioTranslations;

using Albelio.Solrimex.Mobile.Interfaces;
using Albelio.Solrimex.Mobile.Models;
using Albelio.Solrimex.Mobile.Pages;
using Albelio.Solrimex.Mobile.Repositories;
using Albelio.Solrimex.Mobile.ViewModels;
using Albelio.Solrimex.Mobile.Controls;

using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;
using Albelio.Solrimex.Api;

namespace Albelio.Solrimex.Mobile.Views.Worksheet
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class WorksheetHoursTabView : ContentView, IAlbelioTabPage
    {
        /// <summary>
        /// The default WorksheetViewModel is created once, when this static field is initialised,
        /// so every view that never sets Worksheet shares that same instance.
        /// </summary>
        public static readonly BindableProperty WorkwheetViewModelProperty =
            BindableProperty.Create("WorksheetViewModel", typeof(WorksheetViewModel),
            typeof(WorksheetHoursTabView), new WorksheetViewModel(), BindingMode.OneWay);


        public WorksheetHoursTabView()
        {
            // Set before InitializeComponent so the XAML bindings resolve against this view's own
            // properties, such as Worksheet, rather than an inherited context.
            BindingContext = this;
            InitializeComponent();
        }

        public void OnAppearing()
        {
            // Worksheet.Worksheet is dereferenced without a null check here, unlike in loadHours.
            // A non-blank No hides the add button.
            if (!string.IsNullOrWhiteSpace(Worksheet.Worksheet.No))
            {
                addButton.IsVisible = false;
            }

            // Only the first appearance with an empty list triggers a load; later refreshes come
            // from the loadHours calls in the tap and add handlers.
            if (hoursList.Children.Count == 0)
            {
                loadHours();
            }
        }

        public WorksheetViewModel Worksheet
        {
            get { return (WorksheetViewModel)GetValue(WorkwheetViewModelProperty); }
            set { SetValue(WorkwheetViewModelProperty, value); }
        }

        private void loadHours()
        {
            // Clearing first lets every call rebuild the full list, with a fresh tap recognizer
            // for each item.
            this.hoursList.Children.Clear();
            List<UrenBuitendienst> hours = HoursRepository.Instance.UrenBuitendienst;
            // Only lines whose Cost_Object matches a code in the hours list with Overtime false
            // are counted. For example, 4 regular, 2 overtime and 1.5 for an unknown code give 4.
            decimal totalRegularHours = 0m;
            if (this.Worksheet != null)
            {
                foreach (FSWorksheetHourline hourline in this.Worksheet.HoursLines)
                {
                    WorkHoursListItem listItem = new WorkHoursListItem();
                    listItem.Description = hourline.Cost_Object_Name;
                    listItem.Hours = hourline.Quantity.ToString();
                    listItem.WorksheetHourLine = hourline;
                    this.hoursList.Children.Add(listItem);

                    UrenBuitendienst ub = hours.Find(x => x.Code == hourline.Cost_Object);
                    if (ub != null && ub.Overtime == false)
                    {
                        totalRegularHours += hourline.Quantity;
                    }

                    TapGestureRecognizer tap = new TapGestureRecognizer();
                    // Because a foreach variable is new on every iteration, each handler captures
                    // the hourline and ub of its own item.
                    tap.Tapped += async (s, e) =>
                    {
                        // DisplayActionSheet returns the text of the chosen button, which is then
                        // compared with the resource strings.
                        string action = await App.Current.MainPage.DisplayActionSheet(AppResources.MakeYourChoice, AppResources.Cancel, null, AppResources.Edit, AppResources.Remove);

                        if (action == AppResources.Edit)
                        {
                            // ub can be null for a cost object that is not in the hours list;
                            // CommentRequired then falls back to false.
                            var inputPage = new DecimalInputPage(new DecimalInputViewModel()
                            {
                                DecimalQuestion = AppResources.FillInHoursForCostObject.Replace("{Name}", hourline.Cost_Object_Name.ToLower()),
                                DecimalValue = hourline.Quantity,
                                SecondQuestion = AppResources.EnterComment,
                                SecondValue = hourline.HourComment,
                                ShowDateInputForDecimal = true,
                                CommentRequired = (ub != null ? ub.CommentRequired : false)
                            });

                            // Disappearing fires however the modal page is closed, so Success is
                            // what separates a confirmed entry from a cancelled one.
                            inputPage.Disappearing += (t, k) =>
                            {
                                if (inputPage.ViewModel.Success == true)
                                {
                                    // A confirmed value of 0 or less removes the line, the same as
                                    // the Remove action, instead of storing that quantity.
                                    if (inputPage.ViewModel.DecimalValue > 0)
                                    {
                                        hourline.Quantity = inputPage.ViewModel.DecimalValue;
                                        hourline.HourComment = inputPage.ViewModel.SecondValue;

                                        // A line already marked New or Modified keeps its status;
                                        // only a line with status None becomes Modified.
                                        if (hourline.RecordStatus == LocalRecordStatus.None)
                                        {
                                            hourline.RecordStatus = LocalRecordStatus.Modified;
                                        }

                                        // The save message is sent before the list is rebuilt, so
                                        // the receiver gets the view model with the change already
                                        // applied.
                                        MainThread.BeginInvokeOnMainThread(() =>
                                        {
                                            MessagingCenter.Send(Application.Current, "worksheet_ready_for_save", Worksheet);
                                            loadHours();
                                        });
                                    }
                                    else
                                    {
                                        // The line is passed to the repository and removed from
                                        // HoursLines before the list is rebuilt, so it no longer
                                        // appears.
                                        WorksheetRepository.RemoveHourLine(hourline);
                                        this.Worksheet.HoursLines.Remove(hourline);
                                        MainThread.BeginInvokeOnMainThread(() =>
                                        {
                                            MessagingCenter.Send(Application.Current, "worksheet_ready_for_save", Worksheet);
                                            loadHours();
                                        });

                                    }

                                }
                            };

                            await Navigation.PushModalAsync(inputPage);

                        }
                        else if (action == AppResources.Remove)
                        {
                            WorksheetRepository.RemoveHourLine(hourline);
                            this.Worksheet.HoursLines.Remove(hourline);
                            MainThread.BeginInvokeOnMainThread(() =>
                            {
                                MessagingCenter.Send(Application.Current, "worksheet_ready_for_save", Worksheet);
                                loadHours();
                            });
                        }
                    };

                    listItem.GestureRecognizers.Add(tap);
                }

                // "#0.##" keeps at least one integer digit and up to two decimals, so 7.50 shows
                // as "7.5" and 0 shows as "0".
                totalHoursLabel.Text = totalRegularHours.ToString("#0.##");

            }
        }
        /// <summary>
        /// The action sheet lists the cost objects by Name; the choice creates a new hour line
        /// after a quantity is entered.
        /// </summary>
        private async void Handle_Clicked(object sender, EventArgs e)
        {
            List<UrenBuitendienst> hours = HoursRepository.Instance.UrenBuitendienst;
            string[] hoursStrings = hours.Select(x => x.Name).ToArray();
            string action = await App.Current.MainPage.DisplayActionSheet(AppResources.MakeYourChoice, AppResources.Cancel, null, hoursStrings);

            if (action != AppResources.Cancel)
            {
                // The match is by display name, so if two cost objects share a name, the first one
                // in the list is used.
                UrenBuitendienst selectedHour = hours.Find(x => x.Name == action);

                if (selectedHour != null)
                {
                    // Each cost object may appear only once on the worksheet; an existing line
                    // must be edited by tapping it.
                    FSWorksheetHourline hourline = this.Worksheet.HoursLines.Find(x => x.Cost_Object == selectedHour.Code);

                    if (hourline == null)
                    {
                        var inputPage = new DecimalInputPage(new DecimalInputViewModel()
                        {
                            DecimalQuestion = AppResources.FillInHoursForCostObject.Replace("{Name}", selectedHour.Name.ToLower()),
                            DecimalValue = 0,
                            SecondQuestion = AppResources.EnterComment,
                            ShowDateInputForDecimal = true,
                            CommentRequired = selectedHour.CommentRequired
                        });

                        inputPage.Disappearing += (t, k) =>
                        {
                            // Cancelling, or confirming a value of 0 or less, adds nothing.
                            if (inputPage.ViewModel.Success == true && inputPage.ViewModel.DecimalValue > 0)
                            {

                                // The new line gets status New and sync status Green, and it
                                // carries the worksheet number so it stays tied to this worksheet.
                                this.Worksheet.HoursLines.Add(new FSWorksheetHourline
                                {
                                    Cost_Object = selectedHour.Code,
                                    Cost_Object_Name = selectedHour.Name,
                                    Quantity = inputPage.ViewModel.DecimalValue,
                                    HourComment = inputPage.ViewModel.SecondValue,
                                    QuantitySpecified = true,
                                    Worksheet_No = this.Worksheet.Worksheet.No,
                                    RecordStatus = LocalRecordStatus.New,
                                    SyncStatus = SyncStatus.Green
                                });

                                // In this handler, loadHours is called directly rather than
                                // through MainThread.BeginInvokeOnMainThread.
                                MessagingCenter.Send(Application.Current, "worksheet_ready_for_save", Worksheet);
                                loadHours();
                            }
                        };

                        await Navigation.PushModalAsync(inputPage);

                    }
                    else
                    {
                        // Shown instead of the input page when the chosen cost object already has
                        // a line; {Name} is replaced by its display name.
                        await App.Current.MainPage.DisplayAlert(AppResources.Hours, AppResources.AlreadyCarriedOut.Replace("{Name}", selectedHour.Name), AppResources.Ok);
                    }
                }

            }

        }

    }
}
