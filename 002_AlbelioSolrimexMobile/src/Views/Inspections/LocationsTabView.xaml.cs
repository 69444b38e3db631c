/*
 * Lists the saved service locations, lets the user remove one or open it on a map, and adds new
 * ones by QR scan or search. The list is re-read from ServiceLocationRepository each time
 * OnAppearing runs, which its owner and the remove action both call. A chosen or scanned location
 * is not stored here; it is broadcast through MessagingCenter under the LocationSyncCommand key
 * for subscribers to handle. The findPage and scanPage fields stay set while their page is open,
 * which blocks opening a second one, and each is cleared in that page's Disappearing handler.
 */
using Albelio.Solrimex.Api;
using Albelio.Solrimex.Mobile.Controls;
using Albelio.Solrimex.Mobile.Helpers;
using Albelio.Solrimex.Mobile.Models;
using Albelio.Solrimex.Mobile.Pages;
using Albelio.Solrimex.Mobile.Pages.LocationComponents;
using Albelio.Solrimex.Mobile.Repositories;
using Albelio.Solrimex.MobileMaui.Pages;
using Albelio.Solrimex.Mobile.Services;
using AlbelioTranslations;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Maui.Controls;

namespace Albelio.Solrimex.Mobile.Views.Inspections
{
    public partial class LocationsTabView : ContentView, IAlbelioTabPage
    {
        /// <summary>
        /// Non-null while the search page is shown; Handle_Pressed returns early in that case.
        /// </summary>
        FindServiceLocationPage findPage;
        /// <summary>
        /// Non-null while the scanner is shown, so searchByQRCode opens at most one.
        /// </summary>
        ZXingScannerPage scanPage;

        AlbelioQROverlay overlay;

        public LocationsTabView()
        {
            InitializeComponent();

            // Remove is the action sheet's destructive button; Cancel or dismissing the sheet
            // matches neither branch and does nothing.
            locationsListView.ItemTapped += async (sender, e) =>
            { 
                ServiceLocation serviceLocation = (ServiceLocation)e.Item;

                string[] buttons = { AppResources.EnterOnMap };
                var answer = await Application.Current.MainPage.DisplayActionSheet(AppResources.LocationOptions, AppResources.Cancel, AppResources.Remove, buttons);

                if (answer == AppResources.Remove)
                {
                    ServiceLocationRepository.RemoveLocation(serviceLocation);
                    
                    // Rebinds the list so the removed entry disappears at once.
                    OnAppearing();
                }
                else if (answer == AppResources.EnterOnMap)
                {
                    MarkerFinderWebPage mp = new Pages.LocationComponents.MarkerFinderWebPage();

                    mp.ServiceLocationNumber = serviceLocation.No;

                    // The modal push is not awaited, so the handler ends without waiting for the
                    // map page.
                    _ = this.Navigation.PushModalAsync(mp, true);
                }
            }; 
        }

        /// <summary>
        /// Replaces ItemsSource with a fresh read rather than editing the existing list.
        /// </summary>
        public void OnAppearing()
        {
            locationsListView.ItemsSource = ServiceLocationRepository.All();
        }

        /// <summary>
        /// Message name passed to MessagingCenter.Send; subscribers must listen under the same
        /// string.
        /// </summary>
        public string LocationSyncCommand { get; set; }

        private async void Handle_Pressed(object sender, EventArgs e)
        {
            if (findPage != null) { return; }

            var answer = await Application.Current.MainPage.DisplayActionSheet(AppResources.AddVia, AppResources.Cancel, null, AppResources.ScanCode, AppResources.SearchForLocation);

            if (answer == AppResources.ScanCode)
            {
                searchByQRCode();
            }

            if (answer == AppResources.SearchForLocation)
            {
                findPage = new FindServiceLocationPage()
                {
                };

                // Runs on any exit from the search page, so leaving without a selection just
                // resets findPage.
                findPage.Disappearing += (s,ee) =>
                {
                    if(findPage.SelectedApiServiceLocation != null) {
                        downloadLocation(findPage.SelectedApiServiceLocation);
                    }

                    findPage = null;
                };

                await this.Navigation.PushAsync(findPage);
            }
        }

        private async void searchByQRCode()
        {
            if (scanPage != null) { return; }

            scanPage = new ZXingScannerPage();

            // The scanner can report a code more than once; this flag, checked on the main thread,
            // lets only the first result through.
            bool resultHandled = false;

            scanPage.OnScanResult += (sender, result) =>
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    if (resultHandled) { return; }
                    resultHandled = true;

                    // The scanner is closed before the lookup starts, so the alert or sync happens
                    // after it is gone; further results from the same scan are ignored.
                    await Navigation.PopModalAsync();

                    var qrCode = QRHelper.Strip(result.Text);

                    // The lookup runs off the main thread, and both outcomes marshal back to it
                    // because they touch the UI.
                    await Task.Run(async () => {
                        ApiServiceLocation apiServiceLocation = await ServiceLocationService.FindByTransit(qrCode);

                        if (apiServiceLocation != null)
                        {
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                downloadLocation(apiServiceLocation);
                            });
                        }
                        else
                        {
                            Device.BeginInvokeOnMainThread(async () =>
                            {
                                await Application.Current.MainPage.DisplayAlert(AppResources.Transit, AppResources.TransitNotFound, AppResources.Ok);
                            });
                        }
                    });
                });
            };

            scanPage.Disappearing += (sender, e) =>
            {
                // Clearing the field on close lets the scanner be opened again.
                scanPage = null;
            };

            await Navigation.PushModalAsync(scanPage);
        }

        private void downloadLocation(ApiServiceLocation apiServiceLocation)
        {
            // The view itself is the sender, typed as ContentView, which is the sender type
            // subscribers must register for.
            MessagingCenter.Send<ContentView, ApiServiceLocation>(this, LocationSyncCommand, apiServiceLocation);
        }
    }
}
