/*
 * Shows the open construction worksheets as rows on a dashboard tab and lets the user resend,
 * open, delete or create them. OnAppearing schedules reloadList. reloadList queries the repository
 * and builds one view model per worksheet on a background task, then hands each to
 * addWorksheetToList, which switches to the main thread to add the row and attach its sync, open
 * and double-tap delete handlers. The worksheetPage field is shared by the open and add paths:
 * while it is non-null no reload starts, and each page's OnClosing handler sets it back to null.
 */
using Albelio.Solrimex.Mobile.Controls;
using Albelio.Solrimex.Mobile.Common;
using Albelio.Solrimex.Mobile.Factories;
using Albelio.Solrimex.Mobile.ViewModels;
using Albelio.Solrimex.Mobile.Models;
using Albelio.Solrimex.Mobile.Repositories;
using Albelio.Solrimex.Mobile.Services;
using Albelio.Solrimex.Mobile.Pages;
using Albelio.Solrimex.Api;
using AlbelioTranslations;

namespace Albelio.Solrimex.Mobile.Views.Dashboard
{
    public partial class OpenWorksheetsTabView : ContentView, IAlbelioTabPage
    {
        /// <summary>
        /// When true, opening a worksheet whose SyncStatus is Unchanged marks it Dirty first.
        /// </summary>
        private bool showAddNewButton;
        /// <summary>
        /// Passed on to every WorksheetPage this tab opens.
        /// </summary>
        private TransitsOnWorksheetType transitsOnWorksheetType;
        /// <summary>
        /// Set before a load is scheduled and cleared when the background load ends, so repeated
        /// appearances don't start overlapping loads.
        /// </summary>
        private bool isLoading;
        /// <summary>
        /// The page currently pushed from this tab, or null; while set, OnAppearing skips reloading
        /// and the open action does nothing.
        /// </summary>
        private WorksheetPage worksheetPage;

        public OpenWorksheetsTabView()
        {
            InitializeComponent();
        }

        public TransitsOnWorksheetType TransitsOnWorksheetType
        {
            get
            {
                return this.transitsOnWorksheetType;
            }
            set
            {
                this.transitsOnWorksheetType = value;
            }
        }

        public void OnAppearing()
        {
            // Skips when a load is already running or a worksheet page is still open.
            if (!isLoading && worksheetPage == null)
            {
                isLoading = true;
                // reloadList clears the row container, which is a UI change, so it is queued on
                // the main thread.
                MainThread.BeginInvokeOnMainThread(() => {
                    try
                    {
                        this.reloadList();
                    }
                    catch
                    {
                        // Only exceptions raised before the background task starts reach here;
                        // resetting the flag lets the next appearance retry.
                        isLoading = false;
                    }
                });
            }
        }

        private void reloadList()
        {
            // Clearing first keeps rows from an earlier load from being duplicated.
            worksheetListItems.Children.Clear();

            // The query and view-model building run off the UI thread; each finished row is
            // marshalled back in addWorksheetToList.
            Task.Run(() => {
                try
                {
                    List<FSWorksheet> worksheets = WorksheetRepository.FindOpenConstructionWorksheets();
                    foreach (FSWorksheet worksheet in worksheets)
                    {
                        WorksheetViewModel vm = WorksheetViewModelFactory.Build(worksheet, true);
                        // A null view model skips only that worksheet, with an alert naming its
                        // work order number; the remaining worksheets still load.
                        if (vm != null)
                        {
                            this.addWorksheetToList(vm);
                        }
                        else
                        {
                            Application.Current.MainPage.DisplayAlert(AppResources.Worksheet, "Werkstaat voor werkorder " + worksheet.Work_Order_No + " kan niet worden geladen.", AppResources.Ok);
                        }
                    }
                }
                catch (Exception)
                {
                }
                // Reached after success or a swallowed exception, so a failed query does not block
                // later loads.
                isLoading = false;
            });
        }

        private void addWorksheetToList(WorksheetViewModel vm)
        {
            DashboardWorksheetItemView itemView = new DashboardWorksheetItemView();
            itemView.WorksheetViewModel = vm;
            MainThread.BeginInvokeOnMainThread(() =>
            {
                worksheetListItems.Children.Add(itemView);
                // Captured per row, so each row's send action runs at most once for as long as
                // that row exists.
                var syncPressed = false;
                itemView.SyncAction = (obj) =>
                {
                    if (syncPressed)
                    {
                        return;
                    }
                    syncPressed = true;
                    // Resets the worksheet to Waiting and Unchanged and clears its number and
                    // resource fields before everything is queued for sending.
                    obj.Worksheet.SyncStatus = SyncStatus.Waiting;
                    obj.Worksheet.RecordStatus = LocalRecordStatus.Unchanged;
                    obj.Worksheet.No = null;
                    obj.Worksheet.Resource_No = null;
                    obj.Worksheet.Resource_Name = null;
                    TransitRepository.FindInputByWorksheet(obj.Worksheet.LocalGuid);
                    // Every transit, its unit inputs and its pictures are set to Waiting and saved
                    // one by one, so the whole worksheet is picked up together.
                    foreach (TransitInputViewModel transitInput in obj.Transits)
                    {
                        transitInput.Transit.SyncStatus = SyncStatus.Waiting;
                        TransitRepository.UpdateInput(transitInput.Transit);
                        foreach (UnitInput unitInput in transitInput.UnitsInputs)
                        {
                            unitInput.SyncStatus = SyncStatus.Waiting;
                            UnitRepository.UpdateInput(unitInput);
                        }
                        foreach (Models.TransitPicture tiPicture in transitInput.Pictures)
                        {
                            tiPicture.SyncStatus = SyncStatus.Waiting;
                            TransitPictureRepository.UpdateInput(tiPicture);
                        }
                    }
                    // Broadcast with this view as sender; whatever subscribes to this message
                    // performs the actual send.
                    MessagingCenter.Send<ContentView, FSWorksheet>(this, "worksheet_send_button_pressed", obj.Worksheet);
                };
                itemView.OpenAction = (obj) =>
                {
                    // Ignored while another worksheet page is open, so repeated taps cannot push a
                    // second page.
                    if (this.worksheetPage == null)
                    {
                        if (this.showAddNewButton)
                        {
                            if (vm.Worksheet.SyncStatus == SyncStatus.Unchanged)
                            {
                                vm.Worksheet.SyncStatus = SyncStatus.Dirty;
                            }
                        }
                        this.worksheetPage = new WorksheetPage();
                        this.worksheetPage.TransitsOnWorksheetType = this.transitsOnWorksheetType;
                        // The row shows a view model built with true; the page gets a new one
                        // built with false from the same worksheet.
                        vm = WorksheetViewModelFactory.Build(vm.Worksheet, false);
                        this.worksheetPage.WorksheetViewModel = vm;
                        // Clearing the field on close lets this tab open a worksheet again and
                        // lets OnAppearing reload.
                        this.worksheetPage.OnClosing += (e, x) =>
                        {
                            worksheetPage = null;
                        };
                        Navigation.PushAsync(this.worksheetPage);
                    }
                };
                // Only worksheets whose No is null or empty get the delete gesture.
                if (String.IsNullOrEmpty(vm.Worksheet.No))
                {
                    var tapGestureRecognizer = new TapGestureRecognizer() { NumberOfTapsRequired = 2 };
                    tapGestureRecognizer.Tapped += async (s, e) =>
                    {
                        var actionConfirm = await Application.Current.MainPage.DisplayAlert(AppResources.Remove, AppResources.DeleteThisWorksheetQuestion, AppResources.Yes, AppResources.No);
                        if (actionConfirm)
                        {
                            // Deletion needs two separate confirmations before anything is
                            // removed.
                            var confirmedAgain = await Application.Current.MainPage.DisplayAlert(AppResources.AreYouSure, AppResources.AllDataInWorksheetWillBeLost, AppResources.Yes, AppResources.No);
                            if (confirmedAgain)
                            {
                                // Logs the service order number of the deleted worksheet through
                                // ErrorService before removal.
                                ErrorService.Add("WorksheetTabView", "Werkstaat voor SO: " + vm.Worksheet.Service_Order_No + " is verwijderd");
                                WorksheetRepository.Remove(vm.Worksheet, true);
                                // Rebuilds the whole list instead of removing just this row.
                                this.reloadList();
                            }
                        }
                    };
                    itemView.GestureRecognizers.Add(tapGestureRecognizer);
                }
            });
        }

        /// <summary>
        /// Lets the user pick a service order and opens a new construction worksheet for its last
        /// work order, unless an open worksheet for that work order dated today already exists.
        /// </summary>
        private async void add_Clicked(object sender, EventArgs e)
        {
            List<ServiceOrder> serviceOrders = ServiceOrderRepository.All();
            // Each option is the order number with dashes removed, then " - ", then the
            // description; for example No "SO-12" with description "Roof" is shown as "SO12 -
            // Roof".
            string action = await Application.Current.MainPage.DisplayActionSheet(AppResources.ChooseProject, AppResources.Cancel, null, serviceOrders.Select(x => x.No.Replace("-", "") + " - " + x.Description).ToArray());
            if (!string.IsNullOrEmpty(action) && action != AppResources.Cancel)
            {
                // Because dashes were stripped from the number, the first dash in the chosen text
                // is the separator: "SO12 - Roof" splits to "SO12", which is matched against each
                // No with its dashes removed.
                ServiceOrder serviceOrder = serviceOrders.Find(x => x.No.Replace("-", "") == action.Split('-')[0].Trim());
                if (serviceOrder != null)
                {
                    // workOrder is checked for null before its No is read.
                    Workorder workOrder = WorkorderRepository.FindLastByServiceOrder(serviceOrder.No);
                    if (workOrder == null)
                    {
                        return;
                    }
                    // The duplicate check compares the work order number and only the calendar
                    // date of Worksheet_Date with today.
                    FSWorksheet existingWorksheet = WorksheetRepository.FindOpenConstructionWorksheets().Find(x => x.Work_Order_No == workOrder.No && x.Worksheet_Date.Date == DateTime.Now.Date);
                    if (existingWorksheet == null)
                    {
                        this.worksheetPage = new WorksheetPage();
                        // The worksheet is built in memory, marked New and Waiting and dated now;
                        // nothing here saves it, it is only handed to the page.
                        FSWorksheet worksheet = new FSWorksheet()
                        {
                            Work_Order_No = workOrder.No,
                            Service_Order_No = workOrder.Source_No,
                            Status = WorkSheetStatus.Created,
                            Worksheet_Date = DateTime.Now,
                            RecordStatus = LocalRecordStatus.New,
                            SyncStatus = SyncStatus.Waiting,
                            WorksheetType = WorksheetType.Construction
                        };

                        WorksheetViewModel vm = WorksheetViewModelFactory.Build(worksheet, false);
                        this.worksheetPage.WorksheetViewModel = vm;
                        this.worksheetPage.TransitsOnWorksheetType = this.transitsOnWorksheetType;
                        this.worksheetPage.OnClosing += (y, k) =>
                        {
                            worksheetPage = null;
                        };
                        await Navigation.PushAsync(this.worksheetPage);
                    }
                    else
                    {
                        await Application.Current.MainPage.DisplayAlert(AppResources.Worksheet, AppResources.AlreadyWorksheetInServiceOrder, AppResources.Ok);
                    }
                }
            }
        }
    }
}
