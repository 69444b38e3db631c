/*
 * A dashboard card for one worksheet whose XAML bindings read this view's own properties. Setting
 * WorksheetViewModel decides whether the sync button shows and, when it is hidden, attaches a
 * double-tap resend handler to the grid. Sending and opening are left to the SyncAction and
 * OpenAction delegates assigned by the owner; the view only asks for confirmation and then invokes
 * them. A tap on a worksheet with no number toggles its finished flag and saves it through
 * WorksheetHelper.
 */
using System;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Albelio.Solrimex.Api;
using Albelio.Solrimex.Mobile.Helpers;
using Albelio.Solrimex.Mobile.ViewModels;
using AlbelioTranslations;

namespace Albelio.Solrimex.Mobile.Views.Dashboard
{
    public partial class DashboardWorksheetItemView
    {      
        public DashboardWorksheetItemView()
        {
            // Bindings in the markup resolve against this view, so they can reach
            // WorksheetViewModel and its members.
            BindingContext = this;

            InitializeComponent();
        }

        /// <summary>
        /// A binding that updates this property calls SetValue directly and skips the visibility
        /// and gesture logic in the CLR setter below.
        /// </summary>
        public static readonly BindableProperty WorksheetViewModelProperty = BindableProperty.Create(nameof(WorksheetViewModel),
                                                                 typeof(WorksheetViewModel),
                                                                 typeof(DashboardWorksheetItemView),
                                                                 new WorksheetViewModel(),
                                                                 BindingMode.OneWay);

        public ApiFSWorkSheetFull ApiFSWorkSheetFull { get; set; }

        public WorksheetViewModel WorksheetViewModel
        {
            get => (WorksheetViewModel)GetValue(WorksheetViewModelProperty);
            set
            {               
                SetValue(WorksheetViewModelProperty, value);

                // The sync button shows when the worksheet has no number yet or its transmission
                // failed; for example, a number with a Failed status shows it, while a number with
                // any other status hides it and enables double-tap resend.
                syncWorksheet.IsVisible = string.IsNullOrEmpty(value.Worksheet.No) || WorksheetViewModel.Worksheet.Transmission_Status == Transmission_Status.Failed;

                // Add double tap handler to resend
                if (!syncWorksheet.IsVisible)
                {
                    var twoTapedGestureRecognizer = new TapGestureRecognizer { NumberOfTapsRequired = 2 };

                    twoTapedGestureRecognizer.Tapped += async (s, e) =>
                    {
                        // Checked again at tap time because the view model may have been replaced
                        // after this handler was attached.
                        if (!syncWorksheet.IsVisible && !string.IsNullOrEmpty(WorksheetViewModel.Worksheet.No))
                        {
                            if (await Application.Current.MainPage.DisplayAlert(AppResources.AreYouSure, AppResources.ResendWorksheetQuestion, AppResources.Yes, AppResources.No))
                            {
                                MainThread.BeginInvokeOnMainThread(() =>
                                {
                                    if (SyncAction != null)
                                    {
                                        SyncAction(WorksheetViewModel);
                                    }
                                });
                            }
                        }                        
                    };

                   grid.GestureRecognizers.Add(twoTapedGestureRecognizer);
                }
            }
        }

        // When the user is trying to sync, the worksheet is sent
        public Action<WorksheetViewModel> SyncAction;
        // When the user is trying to open the worksheet
        public Action<WorksheetViewModel> OpenAction;

        /// <summary>
        /// Blocks repeated sends from this view; it is cleared only when the user declines, so
        /// after a confirmed send the button stays inert.
        /// </summary>
        bool pressed = false;

        private async void sync_Clicked(object sender, EventArgs e)
        {
            if (pressed)
            {
                return;
            }
            pressed = true;

            // An order of kind "R" with no item lines needs an extra confirmation; declining it
            // releases the pressed guard.
            if (WorksheetViewModel.Order_Kind == "R" && WorksheetViewModel.ItemLines.Count == 0)
            {
                if (!await Application.Current.MainPage.DisplayAlert(AppResources.AreYouSure, AppResources.SendWorksheetWithoutMaterialQuestion, AppResources.Yes, AppResources.No))
                {
                    pressed = false;
                    return;
                }
            }

            if (await Application.Current.MainPage.DisplayAlert(AppResources.AreYouSure, AppResources.SendWorksheetQuestion, AppResources.Yes, AppResources.No))
            {
                // The send is queued on the main thread; with no SyncAction assigned, confirming
                // does nothing.
                MainThread.BeginInvokeOnMainThread(() =>
                {
                    if (SyncAction != null)
                    {
                        SyncAction(WorksheetViewModel);
                    }
                });
            }
            else
            {
                pressed = false;
            }
        }

        private void open_Clicked(object sender, EventArgs e)
        {
            if (OpenAction != null)
            {
                OpenAction(WorksheetViewModel);
            }
        }

        private async void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            System.Console.WriteLine("tapped");
            // Only worksheets without a number (blank or whitespace) can be toggled; numbered ones
            // ignore the tap.
            if (string.IsNullOrWhiteSpace(WorksheetViewModel.Worksheet.No))
            {
                // Marking as finished asks for confirmation, but clearing the flag does not.
                if (!WorksheetViewModel.Work_Order_Finished)
                {
                    // Request confirmation before marking as finished...
                    if (await Application.Current.MainPage.DisplayAlert(AppResources.ReportReady, AppResources.AreYouSureYouWantToCompleteTheServiceOrder, AppResources.Yes, AppResources.No))
                    {
                        WorksheetViewModel.Work_Order_Finished = true;
                        WorksheetHelper.SaveWorksheet(WorksheetViewModel);
                        // The view model was changed in place, so this notification makes bindings
                        // re-read its members even though the reference is unchanged.
                        OnPropertyChanged(nameof(WorksheetViewModel));
                    }
                }
                else
                {
                    WorksheetViewModel.Work_Order_Finished = false;
                    WorksheetHelper.SaveWorksheet(WorksheetViewModel);
                    OnPropertyChanged(nameof(WorksheetViewModel));
                }
            }
        }
    }
}
