/*
 * Builds and runs a step-by-step wizard for recording a new inspection on a transit. On first
 * appearance, a background task creates the tab views in order: photo, general, an optional plan
 * or location step, units, approval, and info. The main thread then adds each view to the grid and
 * to the pagination bar. The approval step sets the status on the shared InspectionLine. The
 * finish handler checks the info tab and saves through InspectionHelper. Close and back both ask
 * for confirmation before popping the page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Albelio.Solrimex.Mobile.Common;
using Albelio.Solrimex.Mobile.Controls;
using Albelio.Solrimex.Mobile.Helpers;
using Albelio.Solrimex.Mobile.Models;
using Albelio.Solrimex.Mobile.Pages.LocationComponents;
using Albelio.Solrimex.Mobile.Repositories;
using Albelio.Solrimex.Mobile.ViewModels;
using AlbelioTranslations;
using Albelio.Solrimex.Mobile.Views.Inspections;
using Albelio.Solrimex.Mobile.Views.Transits;
using Microsoft.Maui.Controls;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Storage;
using SQLite;

namespace Albelio.Solrimex.Mobile.Pages;

public partial class NewInspectionPage : ContentPage
{
	/// <summary>
	/// Makes sure the tabs are built only once, so appearing again (for example after the modal
	/// plan page closes) adds no duplicate tabs.
	/// </summary>
	private bool appeared;
	public NewInspectionPage()
	{
		this.InitializeComponent();
		// The close button pops the page only after the user answers Yes.
		this.paginationBarBar.OnClosePressed += async (object sender, object e) =>
		{
			var answer = await this.DisplayAlert(AppResources.Close, AppResources.SureToGoBack, AppResources.Yes,
				AppResources.No);
			if (answer)
			{
				await this.Navigation.PopAsync();
			}
		};
	}

	/// <summary>
	/// Finish handler. With no InspectionLine, nothing is saved and the page pops. Otherwise it
	/// saves and pops only when the info tab passes its check, and shows an alert if it doesn't.
	/// </summary>
	void Handle_Pressed(object sender, System.EventArgs e)
	{
		if (this.InspectionLine != null)
		{
			if (this.inspectionInfoPage.IsValidForNextPage())
			{
				InspectionHelper.SaveNewInspection(this.TransitDefViewModel,
					this.inspectionInfoPage.InspectionLine, inspectionInfoPage.TransitPicture);
				this.Navigation.PopAsync();
			}
			else
			{
				Application.Current.MainPage.DisplayAlert(AppResources.Inspection, AppResources.FillAllFields,
					AppResources.Ok);
			}
		}
		else
		{
			this.Navigation.PopAsync();
		}
	}


	/// <summary>
	/// Must be set before the page appears, because OnAppearing reads Transit.Location_code and
	/// Marker from it.
	/// </summary>
	public TransitDefViewModel TransitDefViewModel { get; set; }

	/// <summary>
	/// The order in which views are added here becomes the tab order in the pagination bar.
	/// </summary>
	private List<IAlbelioPaginationPage> viewsToBeAdd = new();

	/// <summary>
	/// Created when the page is constructed so Handle_Pressed can query it. OnAppearing later gives
	/// it the InspectionLine and transit.
	/// </summary>
	private InspectionInfoTabView inspectionInfoPage = new();
	private TransitPhotoTabView photoPage = new();

	public InspectionLine InspectionLine { get; set; }

	protected override void OnAppearing()
	{
		if (appeared)
		{
			return;
		}

		appeared = true;

		// The views are built off the UI thread after a 250 ms delay. Only the grid insertion is
		// sent back to the main thread.
		_ = Task.Run(async () =>
		{
			await Task.Delay(250);
			
			// Save picture
			this.photoPage = new TransitPhotoTabView
			{
				Transit = this.TransitDefViewModel
			};
			
			viewsToBeAdd.Add(photoPage);
			
			// Algemeen objecten tabje
			var generalTab = new InspectionWizardGeneralTabView
			{
				TransitDefViewModel = this.TransitDefViewModel
			};
			
			viewsToBeAdd.Add(generalTab);
			
			// Locatie
			var plansOfLocation = LocationComponentRepository.FindPlansBySl(this.TransitDefViewModel.Transit.Location_code);

			// The plan step is added only when the location has plans. With no marker, or a marker
			// with Plan_Id 0, the user is asked a yes/no question; otherwise the existing marker
			// is shown in a location view.
			if (plansOfLocation.Any())
			{
				if (this.TransitDefViewModel.Marker == null || this.TransitDefViewModel.Marker.Plan_Id == 0)
				{
					InpectionToPlanYesNoView transitToPlanYesNoView = new InpectionToPlanYesNoView();
					// Yes opens the plan page as a modal and moves to tab 1 when it disappears. No
					// moves to tab 1 straight away.
					transitToPlanYesNoView.Edited += obj =>
					{
						if (obj)
						{
							TransitToPlanPage transitToPlanPage = new TransitToPlanPage();
							transitToPlanPage.TransitDefViewModel = this.TransitDefViewModel;
							transitToPlanPage.Disappearing += (e, k) => { this.paginationBarBar.MoveToPage(1); };
							this.Navigation.PushModalAsync(transitToPlanPage);
						}
						else
						{
							this.paginationBarBar.MoveToPage(1);
						}
					};
					
					this.viewsToBeAdd.Add(transitToPlanYesNoView);
				}
				else
				{
					TransitWizardLocationPageView locPage = new TransitWizardLocationPageView();
					locPage.AlwaysSavePosition = true;
					locPage.WorksheetViewModel = new WorksheetViewModel()
					{
						LocationCode = this.TransitDefViewModel.Transit.Location_code
						
					};
					locPage.TransitInputViewModel = new TransitInputViewModel()
					{
						Transit = MapperInstance.Instance.Mapper.Map<TransitInput>(TransitDefViewModel.Transit),
						Marker = TransitDefViewModel.Marker,
					};
					
					
					this.viewsToBeAdd.Add(locPage);
				}
			}
			
			var inspectionUnitViewm = new InspectionsUnitsTabView()
			{
				TransitDefViewModel = this.TransitDefViewModel
			};
			
			this.viewsToBeAdd.Add(inspectionUnitViewm);
			
			// Beoordeling
			var inspectionApproveYesNo = new InspectionApproveYesNoTabView();
			// Either answer writes a status on the same InspectionLine that is passed to the info
			// tab and saved by Handle_Pressed, then moves to tab 1.
			inspectionApproveYesNo.Edited += obj =>
			{
				if (obj)
				{
					this.InspectionLine.Execution_Status = "In orde";
					this.paginationBarBar.MoveToPage(1);
				}
				else
				{
					this.InspectionLine.Execution_Status = "Afwijking";
					this.paginationBarBar.MoveToPage(1);
				}
			};
			
			this.viewsToBeAdd.Add(inspectionApproveYesNo);
			
			// Opmerkingen
			this.inspectionInfoPage.InspectionLine = this.InspectionLine;
			this.inspectionInfoPage.Transit = this.TransitDefViewModel;
			
			this.viewsToBeAdd.Add(this.inspectionInfoPage);
			
			MainThread.BeginInvokeOnMainThread(() =>
			{	
				this.addPagesToGrid();
			});
		});
	}


	private void addPagesToGrid()
	{
		// Every view starts hidden in grid row 3 and is registered as a tab in list order.
		foreach (var view in this.viewsToBeAdd)
		{
			((View)view).IsVisible = false;
			Grid.SetRow((View)view, 3);
			this.grid.Children.Add((View)view);
			
			this.paginationBarBar.AddTab(new AlbelioPagination()
			{
				View = view,
			});
		}

		// Called once, after all tabs are registered.
		this.paginationBarBar.OnAppearing();
	}
	
	protected override bool OnBackButtonPressed()
	{
        // Returns true at once to cancel the default back action. The alert's answer is handled in
        // a continuation, and the pop is sent to the main thread.
        Application.Current.MainPage.DisplayAlert(AppResources.AreYouSure, AppResources.CancelInspection, AppResources.Yes, AppResources.No).ContinueWith(async task =>
        {
	        if (task.Result)
	        {
		        MainThread.BeginInvokeOnMainThread(() =>
		        {
			        this.Navigation.PopAsync();
		        });
	        }
        });

        return true;
	}
}
