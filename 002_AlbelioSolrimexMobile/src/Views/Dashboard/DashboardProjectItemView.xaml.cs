/*
 * Shows one service order as a dashboard item and handles its three buttons: starting today's
 * worksheet, opening the project page, and removing the order. The worksheetPage and projectPage
 * fields stop a button from opening a second page while its page is still shown. Each field is
 * cleared by its page's closing or disappearing event. Removal marks the order inactive and, when
 * that succeeds, asks the app to sync.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using Albelio.Solrimex.Mobile.Factories;
using Albelio.Solrimex.Mobile.Models;
using Albelio.Solrimex.Mobile.Pages;
using Albelio.Solrimex.Mobile.Repositories;
using Albelio.Solrimex.Mobile.Services;

namespace Albelio.Solrimex.Mobile.Views.Dashboard;
using Api = Albelio.Solrimex.Api;

public partial class DashboardProjectItemView : ContentView
{
	/// <summary>
	/// Until a binding sets it, the property holds this empty ServiceOrder, so the handlers can
	/// read ServiceOrder.No before any order is bound.
	/// </summary>
	public static readonly BindableProperty ServiceOrderProperty =
		BindableProperty.Create(
			nameof(ServiceOrder),
			typeof(ServiceOrder),
			typeof(DashboardProjectItemView),
			new ServiceOrder(),
			BindingMode.OneWay);

	public ServiceOrder ServiceOrder
	{
		get => (ServiceOrder)this.GetValue(ServiceOrderProperty);
		set => SetValue(ServiceOrderProperty, value);
	}

	WorksheetPage worksheetPage;
	ProjectPage projectPage;
	public DashboardProjectItemView()
    {
        // Binding to the view itself lets the XAML bind to ServiceOrder directly.
        BindingContext = this;

        InitializeComponent();
	}

	void Handle_Clicked(object sender, EventArgs e)
	{
		if(worksheetPage is not null)
			return;

		Task.Run(() =>
		{
			MainThread.BeginInvokeOnMainThread(() =>
			{
				var workorder = WorkorderRepository.FindLastByServiceOrder(ServiceOrder.No);
				// As in the open worksheets' Add, a project without a stored work order adds nothing.
				if (workorder == null)
				{
					return;
				}

				// A new worksheet is started only if no open construction worksheet for this work
				// order is dated today. Otherwise the user is told that one already exists.
				if (WorksheetRepository.FindOpenConstructionWorksheets().Find(x => x.Work_Order_No == workorder.No && x.Worksheet_Date.Date == DateTime.Now.Date) == null)
				{
					var worksheet = WorksheetViewModelFactory.Build(
						new FSWorksheet()
					{
						Work_Order_No = workorder.No,
						Service_Order_No = ServiceOrder.No,
						Status = Api.WorkSheetStatus.InProgress,
						Worksheet_Date = DateTime.Now,
						RecordStatus = Api.LocalRecordStatus.New,
                        SyncStatus = Api.SyncStatus.None,
                    }, false);

					worksheetPage = new WorksheetPage()
					{
						WorksheetViewModel = worksheet,
					};

					// Clearing the field lets the next tap open a worksheet again.
					worksheetPage.OnClosing += (t, k) =>
					{
						worksheetPage = null;
					};

					Navigation.PushAsync(worksheetPage);
				}
				else
				{
					Application.Current.MainPage.DisplayAlert(
						AlbelioTranslations.AppResources.Worksheet,
						AlbelioTranslations.AppResources.AlreadyWorksheetInServiceOrder,
						AlbelioTranslations.AppResources.Ok);
				}
			});
		});
	}

	void open_Clicked(object sender, EventArgs e)
	{
		if(projectPage is null)
		{
			Task.Run(() =>
			{
				MainThread.BeginInvokeOnMainThread(() =>
				{
					projectPage = new ProjectPage()
					{
						ServiceOrder = ServiceOrder,
					};

					// Clearing the reference lets open_Clicked push a new project page later.
					projectPage.Disappearing += (l, k) =>
					{
						projectPage = null;
					};

					Navigation.PushModalAsync(new NavigationPage(projectPage));
				});
			});
		}
	}

	async void remove_Clicked(object sender, EventArgs e)
	{
		// Unlike the date check in Handle_Clicked, any open construction worksheet for this
		// service order blocks removal, whatever its date.
		if (WorksheetRepository.FindOpenConstructionWorksheets().Find(x => x.Service_Order_No == ServiceOrder.No) is not null)
		{
			await Application.Current.MainPage.DisplayAlert(
				AlbelioTranslations.AppResources.Remove,
				AlbelioTranslations.AppResources.ProjectContainsWorksheetError,
				AlbelioTranslations.AppResources.Ok);

			return;
		}

		var result = await Application.Current.MainPage.DisplayAlert(
			AlbelioTranslations.AppResources.Remove,
			AlbelioTranslations.AppResources.RemoveServiceOrderQuestion,
			AlbelioTranslations.AppResources.Yes,
			AlbelioTranslations.AppResources.No);

		if (!result)
			return;

        var successful = await ServiceOrderService.SetInactive(ServiceOrder.No);
		// The log entry is written whether or not SetInactive succeeded.
		ErrorService.Add(nameof(DashboardProjectItemView), $"Gebruiker heeft serviceorder {ServiceOrder.No} verwijderd.");

		if (successful)
		{
			// Only a successful deactivation sends the sync message, and it is sent on the main
			// thread.
			MainThread.BeginInvokeOnMainThread(() => { MessagingCenter.Send(Application.Current, "sync_button_pressed"); });
		}
	}
}
