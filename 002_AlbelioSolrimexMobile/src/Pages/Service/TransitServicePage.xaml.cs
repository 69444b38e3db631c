/*
 * Runs a modal wizard for one transit on a worksheet. On first appearance it builds its steps on a
 * worker thread: a location step when the worksheet's location has plans, then a state question,
 * then a photo step. It hands them to the pagination bar on the main thread. Saving needs a
 * "POSITIVE" picture; it closes the transit, marks any marker lost, adds the transit to the
 * worksheet and broadcasts the worksheet. Both view model properties are read by the background
 * build, so they need to be set before the page appears.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Albelio.Solrimex.Mobile.Controls;
using Albelio.Solrimex.Mobile.Models;
using Albelio.Solrimex.Mobile.Repositories;
using Albelio.Solrimex.Mobile.ViewModels;
using Albelio.Solrimex.Mobile.Views.Transits;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;

namespace Albelio.Solrimex.Mobile.Pages.Service;
using Api = Albelio.Solrimex.Api;

public partial class TransitServicePage : ContentPage
{
	/// <summary>
	/// Makes the steps get built once; later appearances only notify the pagination bar.
	/// </summary>
	bool isAppeared = false;

	public event EventHandler? OnClosing;
	public event EventHandler? EditTransit;
	/// <summary>
	/// Steps collected off the main thread and attached to the grid later, in add order, which is
	/// also tab order.
	/// </summary>
	List<IAlbelioPaginationPage> viewsToBeAdd = new List<IAlbelioPaginationPage>();



	public TransitServicePage()
	{
		InitializeComponent();

		// OnClosing fires and the modal pops only when the user answers Yes.
		paginationBarBar.OnClosePressed += async (object? sender, object e) =>
		{
			var answer = await DisplayAlert(AlbelioTranslations.AppResources.Close, AlbelioTranslations.AppResources.SureToGoBack,
				AlbelioTranslations.AppResources.Yes, AlbelioTranslations.AppResources.No);

			if (answer)
			{
				OnClosing?.Invoke(this, EventArgs.Empty);
				await Navigation.PopModalAsync();
			}
		};
	}

	public WorksheetViewModel WorksheetViewModel { get; set; }

	public TransitInputViewModel TransitInputViewModel { get; set; }



	protected override void OnAppearing()
	{
		if (!isAppeared)
		{
			isAppeared = true;

			// Only construction happens here; grid and bar changes are posted to the main thread
			// below.
			Task.Run(() =>
			{
				try
				{
					var plans = LocationComponentRepository.FindPlansBySl(WorksheetViewModel.LocationCode);

					TransitWizardLocationPageView? tPage = null;

					// The location step is added only when FindPlansBySl returns at least one
					// plan, so the wizard has two or three tabs.
					if (plans.Count > 0)
					{
						tPage = new TransitWizardLocationPageView();
						tPage.WorksheetViewModel = WorksheetViewModel;
						tPage.TransitInputViewModel = TransitInputViewModel;

						addViewtoGrid(tPage);
					}

					var askpage = new TransitAskStateView();
					askpage.Transit = TransitInputViewModel;
					// True advances a page; false pops this modal and then raises EditTransit, but
					// only if a handler is attached, otherwise nothing happens.
					askpage.Approved += async (e) =>
					{
						if (e)
						{
							paginationBarBar.MoveToNextPage();
						}
						else if (EditTransit != null)
						{
							await Navigation.PopModalAsync();
							EditTransit.Invoke(this, EventArgs.Empty);
						}
					};
					addViewtoGrid(askpage);

					var fpage = new TransitWizardPhotoPageView();
					fpage.DocumentType = "POSITIVE";
					fpage.Worksheet = WorksheetViewModel;
					fpage.TransitInputViewModel = TransitInputViewModel;
					fpage.ButtonTitle = AlbelioTranslations.AppResources.TakePhoto;
					addViewtoGrid(fpage);

					MainThread.BeginInvokeOnMainThread(() =>
					{
						addPagesToGrid();

						loadingLabel.IsVisible = false;
						paginationBarBar.OnAppearing();
					});
				}
				catch (Exception ex)
				{
					// A failure here adds no tabs; the loading label is hidden and the exception
					// message shown.
					MainThread.BeginInvokeOnMainThread(async () =>
					{
						loadingLabel.IsVisible = false;
						await DisplayAlert(string.Empty, ex.Message, AlbelioTranslations.AppResources.Close);
					});
				}
			});


		}
		else
		{
			paginationBarBar.OnAppearing();
		}

	}

	private void addViewtoGrid(IAlbelioPaginationPage page)
	{
		this.viewsToBeAdd.Add(page);
	}

	private void addPagesToGrid()
	{
		// Each step goes into grid row 3, starting hidden, and gets a matching tab.
		foreach (var page in this.viewsToBeAdd)
		{
			((View)page).IsVisible = false;
			Grid.SetRow((View)page, 3);
			grid.Children.Add((View)page);

			paginationBarBar.AddTab(new AlbelioPagination
			{
				View = page,
			});
		}
	}


	private void saveButton_Clicked(object sender, EventArgs e)
	{
		// Without a picture of document type "POSITIVE" the click does nothing.
		var positivePhoto = TransitInputViewModel.Pictures.Find(x => x.Document_Type == "POSITIVE");

		if (positivePhoto != null)
		{
			TransitInputViewModel.Transit.OrderType = WorksheetViewModel.OrderType;
			TransitInputViewModel.Transit.Status = Api.TransitStatus.CLOSED;
			TransitInputViewModel.Transit.StatusSpecified = true;

			if (TransitInputViewModel.Marker != null)
			{
				TransitInputViewModel.Marker.MarkerState = Api.MarkerState.LOST;
				TransitInputViewModel.Marker.RecordStatus = Api.LocalRecordStatus.PATCH;
			}

			saveTransit();
		}
	}

	private void saveTransit()
	{
		var result = paginationBarBar.SelectedPage.View.IsValidForNextPage();

		// A transit already synchronized is set to PATCH to mark it as changed locally.
		if (TransitInputViewModel.Transit.RecordStatus == Api.LocalRecordStatus.SYNCHRONIZED)
		{
			TransitInputViewModel.Transit.RecordStatus = Api.LocalRecordStatus.PATCH;
		}

		// The Contains check keeps a transit that was saved before from being added twice.
		if (!WorksheetViewModel.Transits.Contains(TransitInputViewModel))
		{
			WorksheetViewModel.Transits.Add(TransitInputViewModel);
		}

		if (TransitInputViewModel.Transit.RecordStatus == Api.LocalRecordStatus.SYNCHRONIZED)
		{
			TransitInputViewModel.Transit.RecordStatus = Api.LocalRecordStatus.PATCH;
		}

		// Saving itself is left to whatever subscribes to "worksheet_ready_for_save".
		MessagingCenter.Send(Application.Current, "worksheet_ready_for_save", WorksheetViewModel);

		Navigation.PopModalAsync();

		OnClosing?.Invoke(this, EventArgs.Empty);
	}
}
