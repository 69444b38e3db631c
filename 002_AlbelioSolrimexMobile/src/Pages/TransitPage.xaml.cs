/*
 * Shows one transit as a tabbed MAUI page that binds to itself. On its first appearance it loads
 * the transit's units, pictures and marker from the repositories if they are not loaded yet. It
 * then builds tab views according to ViewType, places each in the same grid cell and registers it
 * with the tab bar. Later appearances only forward OnAppearing to the tab bar. Two button handlers
 * set CanClose and ShowEditButton and close the page, and only one of them saves the transit
 * first.
 */
using Albelio.Solrimex.Api;
using Albelio.Solrimex.Mobile.Common;
using Albelio.Solrimex.Mobile.Models;
using Albelio.Solrimex.Mobile.Repositories;
using Albelio.Solrimex.Mobile.Services;
using Albelio.Solrimex.Mobile.ViewModels;
using Albelio.Solrimex.Mobile.Views.Inspections;
using Albelio.Solrimex.Mobile.Views.LocationComponents;
using Albelio.Solrimex.Mobile.Views.Transits;
using Microsoft.Maui.Controls;
using Microsoft.Maui;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Layouts;
using System;
using Albelio.Solrimex.Mobile.Controls;
using System.Linq;
using AlbelioTranslations;


namespace Albelio.Solrimex.Mobile.Pages
{
	public partial class TransitPage : ContentPage
	{
		/// <summary>
		/// Makes editButton_Clicked act once, so a second tap while the pop is being awaited
		/// returns early.
		/// </summary>
		private bool clicked;
		/// <summary>
		/// Stops the tabs from being built again when the page reappears, which would add duplicate
		/// views and tabs.
		/// </summary>
		private bool isAppeared;

		public TransitPage()
		{
			// The page is its own binding source, so XAML bindings resolve against Transit and
			// ServiceOrder. ViewType defaults to Full unless a caller changes it before the page
			// appears.
			BindingContext = this;
			ViewType = TransitPageViewType.Full;
			InitializeComponent();

		}

		/// <summary>
		/// The default ServiceOrder is created once for the property, so that one object is the
		/// value on every page that never sets it.
		/// </summary>
		public static readonly BindableProperty ServiceOrderProperty = BindableProperty.Create(
		propertyName: "ServiceOrder",
		returnType: typeof(ServiceOrder),
		declaringType: typeof(TransitPage),
		defaultValue: new ServiceOrder());

		public ServiceOrder ServiceOrder
		{
			get { return (ServiceOrder)GetValue(ServiceOrderProperty); }
			set { SetValue(ServiceOrderProperty, value); }
		}

		public static readonly BindableProperty TransitProperty = BindableProperty.Create(
			propertyName: "Transit",
			returnType: typeof(TransitDefViewModel),
			declaringType: typeof(TransitPage),
			defaultValue: new TransitDefViewModel());

		public TransitDefViewModel Transit
		{
			get { return (TransitDefViewModel)GetValue(TransitProperty); }
			set { SetValue(TransitProperty, value); }
		}

		public bool CanClose { get; set; }

		protected override void OnAppearing()
		{
				if (!isAppeared)
				{
					isAppeared = true;
					// ShowEditButton is read only on first appearance, so callers must set it
					// before the page is shown.
					editButton.IsVisible = ShowEditButton;

					// Without a transit record no tabs are built, but the tab bar is still
					// notified.
					if (Transit.Transit != null)
					{
						switch (ViewType)
						{
							case TransitPageViewType.Full:
								// A null UnitsDef means nothing is loaded yet; if a caller already
								// set it, pictures and marker are not loaded either.
								if (Transit.UnitsDef == null)
								{
									Transit.UnitsDef = UnitRepository.FindDefByTransit(Transit.Transit.Code);
									// Copied pictures are left out, and any picture without a
									// service location gets the transit's location code.
									Transit.Pictures = TransitPictureRepository.FindDefByTransit(Transit.Transit.Code).FindAll(x => !x.IsCopied);
									foreach (TransitPicture temp in Transit.Pictures)
									{
										if (string.IsNullOrWhiteSpace(temp.ServiceLocationNoFixed))
										{ temp.ServiceLocationNoFixed = Transit.Transit.Location_code; }
									}
									Transit.Marker = MarkerRepository.FindByCode(Transit.Transit.Code);
								}
								showTransitEditTab();
								showUnitsTab();
								showPhotosTab();
								showInspectionTab();
								showMapTab();
								break;
							case TransitPageViewType.OnlyInspection:
								showInspectionTab();
								break;
							case TransitPageViewType.OnlyUnits:
								if (Transit.UnitsDef == null)
								{
									// Only finished units are kept here, and no marker or picture
									// location is filled in.
									Transit.UnitsDef = UnitRepository.FindDefByTransit(Transit.Transit.Code).FindAll(x=> x.Finished).ToList();
									Transit.Pictures = TransitPictureRepository.FindDefByTransit(Transit.Transit.Code).FindAll(x => !x.IsCopied);
								}
								showUnitsTab();
								break;
						}
						// Runs after all tabs are added, so the tab bar sees the full set.
						albelioTabBar.OnAppearing();
					}
					else
					{
						albelioTabBar.OnAppearing();
					}
				}
				else
				{
					albelioTabBar.OnAppearing();
				}
		}

		private void showTransitEditTab()
		{
			TransitEditTabView transitEditTabView = new();
			transitEditTabView.Transit = Transit;

			addViewtoGrid(transitEditTabView);

			AlbelioTab transitTab = new() { Text = AppResources.Transit, View = transitEditTabView };
			albelioTabBar.AddTab(transitTab);
		}
		private void showUnitsTab()
		{
			TransitShowUnitsView transitShowUnitsView = new() { Description = AppResources.UnitRows, Transit = Transit };
			addViewtoGrid(transitShowUnitsView);
			AlbelioTab unitsTab = new() { Text = AppResources.Units, View = transitShowUnitsView };
			albelioTabBar.AddTab(unitsTab);
		}
		private void showPhotosTab()
		{
			TransitPhotoTabView transitPhotoTabView = new() { Transit = Transit };
			addViewtoGrid(transitPhotoTabView);
			AlbelioTab transitPhotoTab = new() { Text = AppResources.Pictures, View = transitPhotoTabView };
			albelioTabBar.AddTab(transitPhotoTab);
		}
		private void showInspectionTab()
		{
			// Only a delivered transit that has an inspection line gets this tab, so
			// OnlyInspection mode can end with no tabs.
			if (Transit.Transit.Status == TransitStatus.Delivered)
			{
				InspectionLine inspectionLine = InspectionLineRepository.FindByCode(Transit.Transit.Code);

				if (inspectionLine != null)
				{
					TransitDefectTabView transitDefectTabView = new() { Transit = Transit, InspectionLine = inspectionLine };
					addViewtoGrid(transitDefectTabView);
					AlbelioTab defectTab = new() { Text = AppResources.Defect, View = transitDefectTabView };
					albelioTabBar.AddTab(defectTab);
				}
			}
		}

		private void showMapTab()
		{
			MarkerOnPlanView markerOnPlanView = new();
			markerOnPlanView.Transit = Transit;
			addViewtoGrid(markerOnPlanView);
			AlbelioTab markerTab = new() { Text = AppResources.Maps, View = markerOnPlanView };
			albelioTabBar.AddTab(markerTab);
		}
		void addViewtoGrid(View page)
		{
			// Every tab view goes into row 2, column 0, so they all share one cell.
			Grid.SetRow(page, 2);
			Grid.SetColumn(page, 0);
			grid.Children.Add(page);
		}
		public bool ShowEditButton { get; set; }
		public TransitPageViewType ViewType { get; set; }

		async void Handle_Clicked(object sender, EventArgs e)
		{
			CanClose = true;
			ShowEditButton = false;
			// Saves the transit before closing; editButton_Clicked closes without saving and sets
			// ShowEditButton to true instead.
			TransitRepository.UpdateDef(Transit.Transit);
			// A page shown modally with an empty navigation stack is closed as a modal; otherwise
			// it is popped with animation.
			if (Navigation.ModalStack.Count>0 && Navigation.NavigationStack.Count ==0) { await Navigation.PopModalAsync();}
			else {	await Navigation.PopAsync(true);}
		}
		async void editButton_Clicked(object sender, EventArgs e)
		{
			if (clicked==true) { return; }
			CanClose = true;
			clicked = true;
			ShowEditButton = true;
			if (Navigation.ModalStack.Count > 0 && Navigation.NavigationStack.Count == 0) { await Navigation.PopModalAsync(); }
			else { await Navigation.PopAsync(true); }
		}
	}
}
