using Albelio.Solrimex.Api;
using Albelio.Solrimex.Mobile.Controls;
using Albelio.Solrimex.Mobile.Helpers;
using Albelio.Solrimex.Mobile.Models;
using Albelio.Solrimex.Mobile.Pages;
using Albelio.Solrimex.Mobile.ViewModels;
using System.Collections.Generic;
using System.Diagnostics;

namespace Albelio.Solrimex.Mobile.Views.Dashboard;

public partial class SendWorksheetsTabView : ContentView, IAlbelioTabPage
{
    bool showAddNewButton = false;

    bool isLoading = false;

    List<WorksheetViewModel> sendedWorksheets = new List<WorksheetViewModel>();

    WorksheetPage? worksheetPage = null;

	public SendWorksheetsTabView()
	{
		InitializeComponent();
	}
	public void OnAppearing()
    {
        if(!isLoading && worksheetPage == null)
        {
            isLoading = true;
            MainThread.BeginInvokeOnMainThread(() =>
            {
                try
                {
                    reloadList();
                }
                catch
                {
                    isLoading = false;
                }
            });
        }
    }

    void reloadList()
    {
        worksheetListItems.Children.Clear();

        Task.Run(() =>
        {
            try
            {
                this.sendedWorksheets = WorksheetHelper.GetSendWorksheets();
                foreach(var worksheet in this.sendedWorksheets)
                {
                    addWorksheetToList(worksheet);
                }
            }
            catch (Exception ex)
            {
#if DEBUG
                Debug.WriteLine(ex.ToString());
#endif
            }

            this.isLoading = false;
        });
    }

    void addWorksheetToList(WorksheetViewModel viewModel)
    {
        var itemView = new DashboardWorksheetItemView();
        itemView.WorksheetViewModel = viewModel;
        MainThread.BeginInvokeOnMainThread(() =>
        {
            worksheetListItems.Children.Add(itemView);

            itemView.SyncAction = (WorksheetViewModel obj) => 
            {
                var copied = WorksheetHelper.GetWorksheet(obj.LocalWorksheetPath);

                copied.Worksheet.SyncStatus = SyncStatus.NEW;
                copied.Worksheet.RecordStatus = LocalRecordStatus.NEW;

                copied.Worksheet.No = null;
                copied.Worksheet.Resource_No = null;
                copied.Worksheet.Resource_Name = null;

                copied.Worksheet.Key = null;
                copied.Worksheet.InternalKey = null;

                foreach (var t in copied.Transits)
                {
                    t.Transit.RecordStatus = LocalRecordStatus.NEW;

                    foreach (var unitInput in t.UnitsInputs)
                    {
                        unitInput.RecordStatus = LocalRecordStatus.NEW;
                    }

                    foreach (var tp in t.Pictures)
                    {
                        tp.RecordStatus = LocalRecordStatus.NEW;
                    }
                }

                WorksheetHelper.SaveWorksheet(copied);

                // send button pressed
                MessagingCenter.Send<ContentView, FSWorksheet>(this, "worksheet_send_button_pressed", copied.Worksheet);
            };

            itemView.OpenAction = (WorksheetViewModel obj) =>
            {
                if (worksheetPage == null)
                {
                    worksheetPage = new Pages.WorksheetPage()
                    {
                        WorksheetViewModel = viewModel
                    };

                    worksheetPage.OnClosing += (object sender, EventArgs e) =>
                    {
                        worksheetPage = null;
                    };

                    this.Navigation.PushAsync(worksheetPage);
                }
            };
        });
    }
}
