/*
 * Lists the transits of the bound service order and lets the user open one, or find one by
 * scanning a code, typing a code, typing a transit number or picking a marker on a plan.
 * OnAppearing fills the list on a background task and adds each item on the main thread; tapping
 * an item pushes a TransitPage. Handle_Clicked shows an action sheet and calls one of four search
 * methods. Each search first looks within the current service order, then within the service
 * location, so a transit that belongs to the location but not to this order produces a message
 * naming its last order. The openTransitPage and scanPage fields hold the page being shown and are
 * cleared on Disappearing, so repeated taps do not stack pages.
 */
using Albelio.Solrimex.Mobile.Common;
using Albelio.Solrimex.Mobile.Controls;
using Albelio.Solrimex.Mobile.Models;
using Albelio.Solrimex.Mobile.Pages;
using Albelio.Solrimex.Mobile.Pages.LocationComponents;
using Albelio.Solrimex.Mobile.Repositories;
using Albelio.Solrimex.Mobile.ViewModels;
using Albelio.Solrimex.Mobile.Views.Worksheet;
using Albelio.Solrimex.MobileMaui.Pages;
using AlbelioTranslations;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.PlatformConfiguration;
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace Albelio.Solrimex.Mobile.Views.Project;

public partial class ProjectTransitsTabView : ContentView, IAlbelioTabPage
{
    /// <summary>
    /// The default is a single ServiceOrder created when the property is registered; every instance
    /// uses it until a real order is bound.
    /// </summary>
    public static readonly BindableProperty ServiceOrderProperty = BindableProperty.Create(nameof(ServiceOrder), typeof(Albelio.Solrimex.Mobile.Models.ServiceOrder), typeof(ProjectTransitsTabView), new Albelio.Solrimex.Mobile.Models.ServiceOrder(), BindingMode.TwoWay);

    /// <summary>
    /// Set by a list tap and cleared when that page disappears; while it is set, further taps on
    /// any item push nothing.
    /// </summary>
    private Albelio.Solrimex.Mobile.Pages.TransitPage openTransitPage;
    /// <summary>
    /// searchByQRCode opens a scanner only while this is null, so a second choice of scanning
    /// cannot stack another scanner.
    /// </summary>
    private Albelio.Solrimex.MobileMaui.Pages.ZXingScannerPage scanPage;
    private AlbelioQROverlay overlay;

    public ProjectTransitsTabView()
    {
        // The view is its own binding context, so XAML bindings resolve against properties such as
        // ServiceOrder; it is set before InitializeComponent so the bindings see it when they are
        // created.
        BindingContext = this;
        InitializeComponent();
    }

    public Albelio.Solrimex.Mobile.Models.ServiceOrder ServiceOrder
    {
        get { return (Albelio.Solrimex.Mobile.Models.ServiceOrder)GetValue(ServiceOrderProperty); }
        set { SetValue(ServiceOrderProperty, value); }
    }

    public void OnAppearing()
    {
        // The list is built only when empty, so returning to the tab keeps the items already
        // loaded instead of querying again.
        if (faclilitiesList.Children.Count == 0)
        {
            faclilitiesList.Children.Clear();
            // Hidden while items arrive one by one, and shown once the loop has queued every item.
            faclilitiesList.IsVisible = false;
            Task.Run(() =>
            {
                // At most the first 50 definitions are listed; for example, an order with 120
                // transits shows 50.
                foreach (TransitDef transit in TransitRepository.FindDefByServiceOrder(ServiceOrder.No).Take(50))
                {
                    FacilityListItem item = new FacilityListItem
                    {
                        Transit = MapperInstance.Instance.Mapper.Map<TransitGeneralViewModel>(transit)
                    };
                    TapGestureRecognizer tap = new TapGestureRecognizer();
                    tap.Tapped += (s, e) =>
                    {
                        // Guards against a quick double tap pushing two TransitPages before the
                        // first one appears.
                        if (openTransitPage == null)
                        {
                            openTransitPage = new Albelio.Solrimex.Mobile.Pages.TransitPage
                            {
                                ServiceOrder = ServiceOrder,
                                Transit = new TransitDefViewModel { Transit = transit }
                            };
                            openTransitPage.Disappearing += (sender2, e2) =>
                            {
                                openTransitPage = null;
                            };
                            Navigation.PushAsync(openTransitPage, true);
                        }
                    };
                    item.GestureRecognizers.Add(tap);
                    // Children may only be changed on the main thread; each add is queued there in
                    // loop order.
                    MainThread.BeginInvokeOnMainThread(() =>
                    {
                        faclilitiesList.Children.Add(item);
                    });
                }
                MainThread.BeginInvokeOnMainThread(() =>
                {
                    faclilitiesList.IsVisible = true;
                });
            });
        }
    }

    private async void Handle_Clicked(object sender, EventArgs e)
    {
        // The action sheet returns the text of the chosen button, so the choice is found by
        // comparing it with the same localized strings; cancelling matches none of the four
        // branches and does nothing.
        string action = await Application.Current.MainPage.DisplayActionSheet(AppResources.HowDoYouWantToSearch, AppResources.Cancel, null,
            AppResources.ScanCode, AppResources.EnterCode, AppResources.EnterTransitNumber, AppResources.EnterOnMap);
        MainThread.BeginInvokeOnMainThread(() =>
        {
            if (action == AppResources.ScanCode)
            {
                searchByQRCode();
            }
            if (action == AppResources.EnterCode)
            {
                searchByManualCode();
            }
            if (action == AppResources.EnterTransitNumber)
            {
                searchByReference();
            }
            if (action == AppResources.EnterOnMap)
            {
                searchOnPlan();
            }
        });
    }

    private void searchOnPlan()
    {
        MarkerFinderWebPage markerFindPage = new MarkerFinderWebPage();
        markerFindPage.ServiceLocationNumber = ServiceOrder.Service_Location_No;
        // The marker's transit code is looked up within the whole service location, not only
        // within this order, so any transit at the location opens.
        markerFindPage.MarkerSelected += async (object sender, Marker e) =>
        {
            // The picker modal is closed without animation before the lookup, so the result page
            // or alert appears over this tab.
            await markerFindPage.Navigation.PopModalAsync(false);
            Console.WriteLine(ServiceOrder.Service_Location_No);
            TransitDef transitDef = TransitRepository.FindDefByCodeAndLocation(e.TransitCode, ServiceOrder.Service_Location_No);
            if (transitDef != null)
            {
                Albelio.Solrimex.Mobile.Pages.TransitPage transitPage = new Albelio.Solrimex.Mobile.Pages.TransitPage
                {
                    ServiceOrder = ServiceOrder,
                    Transit = new TransitDefViewModel
                    {
                        Transit = transitDef,
                        UnitsDef = UnitRepository.FindDefByTransit(transitDef.Code),
                        Pictures = TransitPictureRepository.FindDefByTransit(transitDef.Code)
                    }
                };
                MainThread.BeginInvokeOnMainThread(() =>
                {
                    Navigation.PushAsync(transitPage, true);
                });
            }
            else
            {
                await Application.Current.MainPage.DisplayAlert(AppResources.Transit, AppResources.TransitNotFound, AppResources.Ok);
            }
        };
        Navigation.PushModalAsync(markerFindPage);
    }

    /// <summary>
    /// Has three outcomes: the code belongs to this order, and a TransitPage is pushed with its
    /// units and pictures; it exists only elsewhere at the location, and an alert names its last
    /// service order; or it is unknown, and a not-found alert is shown. It can run off the main
    /// thread, so every UI step is dispatched.
    /// </summary>
    private void showTransit(string code)
    {
        TransitDef transitDef = TransitRepository.FindDefByCodeAndServiceOrder(code, ServiceOrder.No);
        if (transitDef != null)
        {
            Albelio.Solrimex.Mobile.Pages.TransitPage transitPage = new Albelio.Solrimex.Mobile.Pages.TransitPage
            {
                ServiceOrder = ServiceOrder,
                Transit = new TransitDefViewModel
                {
                    Transit = transitDef,
                    UnitsDef = UnitRepository.FindDefByTransit(transitDef.Code),
                    Pictures = TransitPictureRepository.FindDefByTransit(transitDef.Code)
                }
            };
            MainThread.BeginInvokeOnMainThread(() =>
            {
                Navigation.PushAsync(transitPage, true);
            });
            return;
        }
        // Second lookup, reached only when the order lookup failed, to tell a transit on another
        // order apart from one that does not exist.
        transitDef = TransitRepository.FindDefByCodeAndLocation(code, ServiceOrder.Service_Location_No);
        if (transitDef != null)
        {
            MainThread.BeginInvokeOnMainThread(() =>
            {
                // The "{ServiceOrder}" placeholder in the localized text is replaced with the
                // transit's Last_Service_Order_No.
                Application.Current.MainPage.DisplayAlert(AppResources.Transit, AppResources.TransitNotFoundOnServiceOrder.Replace("{ServiceOrder}", transitDef.Last_Service_Order_No), AppResources.Ok);
            });
            return;
        }
        MainThread.BeginInvokeOnMainThread(() =>
        {
            Application.Current.MainPage.DisplayAlert(AppResources.Transit, AppResources.TransitNotFound, AppResources.Ok);
        });
    }

    private async void searchByQRCode()
    {
        if (scanPage == null)
        {
            overlay = new AlbelioQROverlay();
            scanPage = new Albelio.Solrimex.MobileMaui.Pages.ZXingScannerPage();
            // One flag for each scanner session, captured by the handler, so each newly opened
            // scanner accepts its own first code.
            bool scanHandled = false;
            scanPage.OnScanResult += (object sender, ScanResult result) =>
            {
                // Checking and setting the flag on the dispatcher keeps concurrent scan callbacks
                // from both passing the check.
                Dispatcher.Dispatch(() =>
                {
                    // The scanner reports a code until it closes; only the first is used.
                    if (scanHandled)
                    {
                        return;
                    }
                    scanHandled = true;
                    // Closes the scanner modal; its Disappearing handler then clears scanPage so
                    // the next scan opens a fresh scanner.
                    Navigation.PopModalAsync();
                    // The repository lookup runs off the UI thread; showTransit dispatches its own
                    // UI work.
                    Task.Run(() =>
                    {
                        showTransit(result.Text);
                    });
                });
            };
            scanPage.Disappearing += (sender, e) =>
            {
                scanPage = null;
            };
            // The scanner is wrapped in a NavigationPage so it is shown with its own navigation
            // bar inside the modal.
            await Navigation.PushModalAsync(new NavigationPage(scanPage));
        }
    }

    private async void searchByManualCode()
    {
        // Cancelling returns null, and empty or whitespace input is ignored along with it.
        string code = await Application.Current.MainPage.DisplayPromptAsync(AppResources.EnterCode, AppResources.EnterCode, "OK", "Cancel", null, -1, null, "");
        if (!string.IsNullOrWhiteSpace(code))
        {
            // On a match, showTransit repeats this order lookup with the stored code and pushes
            // the page; the else branch gives the same two alerts that showTransit would.
            TransitDef transitDef = TransitRepository.FindDefByCodeAndServiceOrder(code, ServiceOrder.No);
            if (transitDef != null)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    showTransit(transitDef.Code);
                });
            }
            else
            {
                transitDef = TransitRepository.FindDefByCodeAndLocation(code, ServiceOrder.Service_Location_No);
                if (transitDef != null)
                {
                    await Application.Current.MainPage.DisplayAlert(AppResources.Transit, AppResources.TransitNotFoundOnServiceOrder.Replace("{ServiceOrder}", transitDef.Last_Service_Order_No), AppResources.Ok);
                }
                else
                {
                    await Application.Current.MainPage.DisplayAlert(AppResources.Transit, AppResources.TransitNotFound, AppResources.Ok);
                }
            }
        }
    }

    private async void searchByReference()
    {
        // A transit number is matched against the reference field rather than the code, and a
        // numeric keyboard is offered.
        string reference = await Application.Current.MainPage.DisplayPromptAsync(AppResources.EnterTransitNumber, AppResources.EnterTransitNumber, "OK", "Cancel", null, -1, Keyboard.Numeric, "");
        if (!string.IsNullOrWhiteSpace(reference))
        {
            TransitDef transitDef = TransitRepository.FindDefByReferenceAndServiceOrder(reference, ServiceOrder.No);
            if (transitDef != null)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    // The page is opened by the matched transit's code, so showTransit finds it on
                    // this order and pushes it.
                    showTransit(transitDef.Code);
                });
            }
            else
            {
                transitDef = TransitRepository.FindDefByReferenceAndLocation(reference, ServiceOrder.Service_Location_No);
                if (transitDef != null)
                {
                    await Application.Current.MainPage.DisplayAlert(AppResources.Transit, AppResources.TransitNotFoundOnServiceOrder.Replace("{ServiceOrder}", transitDef.Last_Service_Order_No), AppResources.Ok);
                }
                else
                {
                    await Application.Current.MainPage.DisplayAlert(AppResources.Transit, AppResources.TransitNotFound, AppResources.Ok);
                }
            }
        }
    }
}
