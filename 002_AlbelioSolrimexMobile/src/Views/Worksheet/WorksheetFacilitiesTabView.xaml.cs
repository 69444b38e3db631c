/*
 * Shows the transits held by the bound worksheet as a tappable list and lets the user add, open,
 * copy or remove them through action sheets and modal pages. OnAppearing sets which buttons are
 * visible and calls loadTransits, which builds the list items on a background task and swaps them
 * into the layout on the main thread. The button handlers lead through one of several lookups (QR
 * scan, typed code, transit number, map, search page) to either showTransitDev, which views or
 * copies a transit definition, or addTransitToPlan for Marker worksheets. New entries get fresh
 * local identifiers and a link to the worksheet before a wizard or service page opens. Most of
 * those pages call OnAppearing again when they close, so the list is rebuilt, and several send a
 * "worksheet_ready_for_save" message. The page fields remember which modal page is open and are
 * set back to null when it closes, so the same kind of page is not pushed twice.
 */
using Albelio.Solrimex.Api;
using Albelio.Solrimex.Mobile.Controls;
using Albelio.Solrimex.Mobile.Pages;
using Albelio.Solrimex.Mobile.Pages.LocationComponents;
using Albelio.Solrimex.Mobile.Pages.Markers;
using Albelio.Solrimex.Mobile.Pages.Service;
using Albelio.Solrimex.Mobile.Repositories;
using Albelio.Solrimex.Mobile.ViewModels;
using Albelio.Solrimex.MobileMaui.Pages;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Maui;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;
using Device = Microsoft.Maui.Controls.Device;
using Application = Microsoft.Maui.Controls.Application;
using Albelio.Solrimex.Mobile.Helpers;
using Albelio.Solrimex.Mobile.Models;

namespace Albelio.Solrimex.Mobile.Views.Worksheet
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class WorksheetFacilitiesTabView : ContentView, IAlbelioTabPage
    {
        /// <summary>
        /// Backing field for TransitsOnWorksheetType. The lookup callbacks read this field when a
        /// result arrives, not when the search started, to choose between the Construction and
        /// Marker handling.
        /// </summary>
        private TransitsOnWorksheetType transitsOnWorksheetType;
        /// <summary>
        /// Re-entry flag for OnAppearing. It is set before loadTransits starts and cleared only
        /// inside the main-thread callback that has finished refilling the list, so calls made
        /// while a rebuild is pending return without starting a second one.
        /// </summary>
        private bool isappearing;

        /// <summary>
        /// The property is registered under the name "WorksheetViewModel", which XAML bindings must
        /// use. Its default value is one WorksheetViewModel created once at registration, so a view
        /// whose Worksheet is never set reads that shared instance.
        /// </summary>
        public static readonly BindableProperty WorkwheetViewModelProperty = BindableProperty.Create("WorksheetViewModel", typeof(WorksheetViewModel), typeof(WorksheetFacilitiesTabView), new WorksheetViewModel(), BindingMode.OneWay);

        private bool showCompletedFacilities = true;

        /// <summary>
        /// Wizard opened from this view, or null. The tap menu's Open and Copy choices and
        /// newTransitButton_Clicked do nothing while it is set. Each close handler that sets it
        /// back to null is what allows another wizard to open.
        /// </summary>
        private NewTransitWizardPage transitWizardPage;
        /// <summary>
        /// Scanner page while a scan is running; searchByQRCode does nothing while it is set, and
        /// its Disappearing handler clears it.
        /// </summary>
        private ZXingScannerPage scanPage;
        /// <summary>
        /// TransitPage that shows a transit definition. Its Disappearing handler reads
        /// ShowEditButton and CanClose from this field, then clears it.
        /// </summary>
        private TransitPage openTransitPage;
        /// <summary>
        /// Open search page. searchForTransit and the survey menu push a new one only when this is
        /// null.
        /// </summary>
        private SearchOpenTransitsPage searchPage;

        public WorksheetFacilitiesTabView()
        {
            // The view is its own binding context, set before InitializeComponent, so bindings
            // created while the XAML loads resolve against this view's properties, such as
            // Worksheet.
            BindingContext = this;
            InitializeComponent();
        }

        /// <summary>
        /// Construction or Marker. It controls which buttons and search options appear, what
        /// happens to a found transit, and it is copied onto every new transit input created here.
        /// </summary>
        public TransitsOnWorksheetType TransitsOnWorksheetType
        {
            get => transitsOnWorksheetType;
            set => transitsOnWorksheetType = value;
        }

        /// <summary>
        /// Called whenever the tab becomes visible, and again by the close handlers of the modal
        /// pages opened here, so the list shows transits that were added or removed.
        /// </summary>
        public void OnAppearing()
        {
            // A rebuild is still pending, for example when a page closes during a rebuild.
            // Returning here stops two background builds from racing to fill the same layout.
            if (isappearing)
            {
                return;
            }

            // Marker worksheets cannot create or copy transits from this tab. The search and open
            // buttons stay visible unless the worksheet-number check below hides them as well.
            if(TransitsOnWorksheetType == TransitsOnWorksheetType.Marker)
            {
                newButton.IsVisible = false;
                copyButton.IsVisible = false;
            }

            isappearing = true;

            // A worksheet that already has a number is read-only here. All four action buttons are
            // hidden, and the tap menu below also drops Copy and Remove under the same condition.
            if (!string.IsNullOrWhiteSpace(Worksheet.Worksheet.No))
            {
                newButton.IsVisible = false;
                copyButton.IsVisible = false;
                openButton.IsVisible = false;
                searchButton.IsVisible = false;
            }

            loadTransits();
        }

        /// <summary>
        /// Builds one FacilityListItem per worksheet transit. The work runs on a thread-pool
        /// thread, and only the final swap of the layout's children runs on the main thread.
        /// </summary>
        void loadTransits()
        {
            // Takes a snapshot of the list on the calling thread. The background loop then walks a
            // fixed copy while tap handlers may add to or remove from Worksheet.Transits.
            var transits = Worksheet.Transits.ToList();
            Task.Run(() =>
            {
                List<FacilityListItem> itemsToAdd = new List<FacilityListItem>();
                foreach (var transit in transits)
                {
                    // Each pass overwrites this static value, so after the loop it holds the
                    // InternalKey of the last transit in the snapshot. With an empty list it is
                    // left unchanged.
                    TransitRepository.LastUnitInternalKey = transit.Transit.InternalKey;

                    var newItem = new FacilityListItem
                    {
                        Transit = MapperInstance.Instance.Mapper.Map<TransitGeneralViewModel>(transit.Transit),
                    };

                    // Each item gets its own recognizer, and its closure captures that item's
                    // transit, so the menu always acts on the row that was tapped.
                    TapGestureRecognizer t = new TapGestureRecognizer();
                    // Per-row flag that ignores further taps while this row's action sheet is
                    // open. It is reset once the sheet returns, so the row can be tapped again
                    // later.
                    bool gestureTapped = false;
                    t.Tapped += async (s, e) =>
                    {
                        if (gestureTapped)
                        {
                            return;
                        }

                        gestureTapped = true;
                        // Open is always offered. Copy is offered only while the worksheet has no
                        // number, matching the button rules in OnAppearing.
                        List<string> arrLst = new List<string> { AlbelioTranslations.AppResources.Open };
                        if (string.IsNullOrWhiteSpace(Worksheet.Worksheet.No))
                        {
                            arrLst.Add(AlbelioTranslations.AppResources.Copy);
                        }

                        // The destructive Remove button is passed only when the worksheet has no
                        // number. Passing null leaves it out. The returned text is compared below
                        // against the same translated strings.
                        string action = await Application.Current.MainPage.DisplayActionSheet(
                        AlbelioTranslations.AppResources.Transit,
                        AlbelioTranslations.AppResources.Cancel,
                        string.IsNullOrWhiteSpace(Worksheet.Worksheet.No) ? AlbelioTranslations.AppResources.Remove : null, arrLst.ToArray());

                        // Reset before acting on the choice, so a long-running action such as the
                        // confirmation dialogs does not keep the row locked.
                        gestureTapped = false;

                        if (action == AlbelioTranslations.AppResources.Open)
                        {
                            // Open edits the worksheet's own TransitInputViewModel in the wizard,
                            // not a copy. If a wizard is already open, the tap is ignored.
                            if (transitWizardPage == null)
                            {
                                transitWizardPage = new NewTransitWizardPage();
                                transitWizardPage.WorksheetViewModel = Worksheet;
                                transitWizardPage.TransitInputViewModel = transit;

                                // The push is not awaited, and OnClosing is attached right after
                                // it. On close, the field is cleared, a garbage collection is
                                // forced and the list is rebuilt.
                                Navigation.PushModalAsync(transitWizardPage);
                                transitWizardPage.OnClosing += (sender3, e3) => {
                                    transitWizardPage = null;
                                    GC.Collect();
                                    OnAppearing();
                                };
                            }
                        }
                        else if (action == AlbelioTranslations.AppResources.Copy)
                        {
                            if (transitWizardPage == null)
                            {
                                // Copy builds a new input from this transit through
                                // showTransitInput. That method adds the copy to
                                // Worksheet.Transits and opens its own wizard.
                                showTransitInput(transit.Transit);
                            }
                        }
                        else if (action == AlbelioTranslations.AppResources.Remove)
                        {
                            // Removal asks twice. Only two Yes answers in a row remove the stored
                            // input through the repository, remove the view model from the
                            // worksheet and rebuild the list.
                            bool answer = await Application.Current.MainPage.DisplayAlert(AlbelioTranslations.AppResources.Remove,
                                AlbelioTranslations.AppResources.DeleteThisTransitQuestion, AlbelioTranslations.AppResources.Yes, AlbelioTranslations.AppResources.No);
                            if (answer)
                            {
                                bool answer2 = await Application.Current.MainPage.DisplayAlert(AlbelioTranslations.AppResources.AreYouSure,
                                    AlbelioTranslations.AppResources.DeleteThisTransitQuestion, AlbelioTranslations.AppResources.Yes, AlbelioTranslations.AppResources.No);
                                if (answer2)
                                {
                                    TransitRepository.RemoveInput(transit.Transit);
                                    // Remove complete TransitInputViewModel from the list.
                                    Worksheet.Transits.Remove(transit);
                                    OnAppearing();
                                }
                            }
                        }
                    };

                    newItem.GestureRecognizers.Add(t);
                    itemsToAdd.Add(newItem);
                }

                // The layout is cleared and refilled in one main-thread callback, so it always
                // matches the snapshot. Clearing isappearing last means the next OnAppearing can
                // only start after the UI is up to date.
                MainThread.BeginInvokeOnMainThread(() =>
                {
                    faclilitiesList.Children.Clear();
                    foreach (var itemToAdd in itemsToAdd)
                    {
                        faclilitiesList.Children.Add(itemToAdd);
                    }

                    isappearing = false;
                });
            });
        }

        /// <summary>
        /// The bound worksheet view model. Every handler here reads its number, LocationCode,
        /// Service_Order_No, OrderType and Transits through this property.
        /// </summary>
        public WorksheetViewModel Worksheet
        {
            get { return (WorksheetViewModel)GetValue(WorkwheetViewModelProperty); }
            set { SetValue(WorkwheetViewModelProperty, value); }
        }

        /// <summary>
        /// Does nothing while a wizard is open. If the worksheet's location has surveyed transits
        /// (count above zero), the user chooses between a blank transit and taking one over from a
        /// survey. With a count of 0 the blank wizard opens straight away.
        /// </summary>
        private async void newTransitButton_Clicked(object sender, EventArgs e)
        {
            if (transitWizardPage == null)
            {
                if (TransitRepository.CountSurveyByLocation(Worksheet.LocationCode) > 0)
                {
                    string action = await Application.Current.MainPage.DisplayActionSheet(
                        AlbelioTranslations.AppResources.MakeYourChoice,
                        AlbelioTranslations.AppResources.Cancel,
                        null,
                        AlbelioTranslations.AppResources.NewTransit,
                        AlbelioTranslations.AppResources.TakeoverFromSurvey);

                    // A dismissed sheet (null) or Cancel leaves everything unchanged.
                    if (action != null && action != AlbelioTranslations.AppResources.Cancel)
                    {
                        if (action == AlbelioTranslations.AppResources.NewTransit)
                        {
                            createNewTransit();
                        }
                        else if (action == AlbelioTranslations.AppResources.TakeoverFromSurvey)
                        {
                            showNewTransitFromSuveyMenu();
                        }
                    }
                }
                else
                {
                    createNewTransit();
                }
            }
        }

        /// <summary>
        /// Starts a blank transit input stamped with this tab's worksheet type and opens the wizard
        /// without animation. This method does not add the input to Worksheet.Transits. Closing the
        /// wizard clears transitWizardPage and rebuilds the list.
        /// </summary>
        void createNewTransit()
        {
            TransitInputViewModel newTransit = new TransitInputViewModel();
            newTransit.Transit.TransitsOnWorksheetType = TransitsOnWorksheetType;

            transitWizardPage = new NewTransitWizardPage();
            transitWizardPage.TransitInputViewModel = newTransit;
            transitWizardPage.WorksheetViewModel = Worksheet;

            transitWizardPage.OnClosing += (sender3, e3) =>
            {
                transitWizardPage = null;
                OnAppearing();
            };

            Navigation.PushModalAsync(transitWizardPage, false);
        }

        /// <summary>
        /// Offers three ways to pick a surveyed transit definition: the search page, a typed
        /// transit number, or the map. Each way ends in copySurveyToNewTransit, and a failed lookup
        /// shows a not-found alert.
        /// </summary>
        async void showNewTransitFromSuveyMenu()
        {
            string action = await Application.Current.MainPage.DisplayActionSheet(
                AlbelioTranslations.AppResources.Survey,
                AlbelioTranslations.AppResources.Cancel,
                null,
                AlbelioTranslations.AppResources.Advanced,
                AlbelioTranslations.AppResources.EnterTransitNumber,
                AlbelioTranslations.AppResources.EnterOnMap);

            if (action != null && action != AlbelioTranslations.AppResources.Cancel)
            {
                if (action == AlbelioTranslations.AppResources.Advanced)
                {
                    if (searchPage == null)
                    {
                        // The search page shows all transits and gets SearchTransit_Type set to 1,
                        // unlike searchForTransit, which leaves that property at its default.
                        searchPage = new SearchOpenTransitsPage
                        {
                            Worksheet = Worksheet,
                            TransitsToShow = TransitsToShowEnum.All,
                            SearchTransit_Type = 1
                        };

                        // Copies the selection, if any, when the page leaves the screen. The field
                        // is cleared in both cases, so the menu can open a search page again.
                        searchPage.Disappearing += (e, k) =>
                        {
                            if (searchPage.SelectedTransitDef != null)
                            {
                                copySurveyToNewTransit(searchPage.SelectedTransitDef);
                            }

                            searchPage = null;
                        };

                        Navigation.PushModalAsync(searchPage, true);
                    }
                }
                else if (action == AlbelioTranslations.AppResources.EnterTransitNumber)
                {
                    // Numeric prompt. A cancelled prompt returns null, which IsNullOrWhiteSpace
                    // treats like blank input, so nothing happens.
                    string referenceId = await Application.Current.MainPage.DisplayPromptAsync(
                        AlbelioTranslations.AppResources.EnterTransitNumber,
                        AlbelioTranslations.AppResources.EnterTransitNumber,
                        "OK",
                        "Cancel", keyboard: Keyboard.Numeric);
                    if (!string.IsNullOrWhiteSpace(referenceId))
                    {
                        // The lookup is limited to the worksheet's location. A null result shows
                        // the not-found alert instead of opening a page.
                        TransitDef transit = TransitRepository.FindDefByReferenceAndLocationAddType1(referenceId, Worksheet.LocationCode);
                        if (transit != null)
                        {
                            copySurveyToNewTransit(transit);
                        }
                        else
                        {
                            await Application.Current.MainPage.DisplayAlert(
                                AlbelioTranslations.AppResources.Transit,
                                AlbelioTranslations.AppResources.TransitNotFound,
                                AlbelioTranslations.AppResources.Ok);
                        }
                    }
                }
                else if (action == AlbelioTranslations.AppResources.EnterOnMap)
                {
                    // Map picker for the worksheet's location, with PreferredMarkerState set to
                    // NotFound. The chosen marker's TransitCode is looked up within the same
                    // location.
                    MarkerFinderWebPage markerFindPage = new MarkerFinderWebPage();
                    markerFindPage.ServiceLocationNumber = Worksheet.LocationCode;
                    markerFindPage.PreferredMarkerState = MarkerState.NotFound;
                    markerFindPage.MarkerSelected += async (sender, e) =>
                    {
                        // The map page is popped and awaited before the lookup, so any page
                        // copySurveyToNewTransit pushes lands on this view and not on the closing
                        // map.
                        await markerFindPage.Navigation.PopModalAsync(false);
                        TransitDef transit = TransitRepository.FindDefByCodeAndLocation(e.TransitCode, Worksheet.LocationCode);
                        if (transit != null)
                        {
                            copySurveyToNewTransit(transit);
                        }
                        else
                        {
                            await Application.Current.MainPage.DisplayAlert(
                                AlbelioTranslations.AppResources.Transit,
                                AlbelioTranslations.AppResources.TransitNotFound,
                                AlbelioTranslations.AppResources.Ok);
                        }
                    };

                    Navigation.PushModalAsync(markerFindPage);
                }
            }
        }

        /// <summary>
        /// First shows the survey transit, with its units and pictures, in a TransitPage. If that
        /// page closes with CanClose true and ShowEditButton still true, the definition is copied
        /// into a new input and opened in the wizard.
        /// </summary>
        void copySurveyToNewTransit(TransitDef transitDev)
        {
            // The service order is looked up by the worksheet's Service_Order_No and handed to
            // TransitPage for display.
            ServiceOrder so = ServiceOrderRepository.FindBySo(Worksheet.Service_Order_No);

            openTransitPage = new TransitPage
            {
                ShowEditButton = true,
                ServiceOrder = so,
                Transit = new TransitDefViewModel
                {
                    Transit = transitDev,
                    UnitsDef = UnitRepository.FindDefByTransit(transitDev.Code),
                    Pictures = TransitPictureRepository.FindDefByTransit(transitDev.Code),
                }
            };

            // Acts only while openTransitPage is still set and reports CanClose. Clearing the
            // field first means any later Disappearing from the same page finds null and does
            // nothing.
            openTransitPage.Disappearing += async (e, k) =>
            {
                if (openTransitPage != null && openTransitPage.CanClose)
                {
                    // ShowEditButton is read before the field is cleared, because the reference is
                    // gone after the next line.
                    var showEdit = openTransitPage.ShowEditButton;
                    openTransitPage = null;
                    if (showEdit)
                    {
                        // The helper is called with true here, while showTransitDev's copy mode
                        // passes false. The copy then gets Transit_Type 0 and this tab's worksheet
                        // type before the wizard opens.
                        TransitInputViewModel viewModel = CopyTransitHelper.CopyToNewTransitInputViewModel(transitDev, Worksheet, true);
                        viewModel.Transit.Transit_Type = 0;
                        viewModel.Transit.TransitsOnWorksheetType = TransitsOnWorksheetType;

                        transitWizardPage = new NewTransitWizardPage();
                        transitWizardPage.TransitInputViewModel = viewModel;
                        transitWizardPage.WorksheetViewModel = Worksheet;
                        transitWizardPage.OnClosing += (sender3, e3) =>
                        {
                            transitWizardPage = null;
                            OnAppearing();
                        };

                        Navigation.PushModalAsync(transitWizardPage, false);
                    }
                }
            };

            Navigation.PushModalAsync(openTransitPage, true);
        }

        /// <summary>
        /// ScanCode and TransitNumber are always offered. Construction worksheets also get the map
        /// and the advanced search. Every branch passes SearchModeFor.Normal.
        /// </summary>
        private async void findButton_Clicked(object sender, EventArgs e)
        {
            var opties = new List<string>
            {
                AlbelioTranslations.AppResources.ScanCode,
                AlbelioTranslations.AppResources.TransitNumber,
            };

            if (TransitsOnWorksheetType == TransitsOnWorksheetType.Construction)
            {
                opties.Add(AlbelioTranslations.AppResources.EnterOnMap);
                opties.Add(AlbelioTranslations.AppResources.Advanced);
            }

            string action = await Application.Current.MainPage.DisplayActionSheet(
                AlbelioTranslations.AppResources.HowDoYouWantToSearch,
                AlbelioTranslations.AppResources.Cancel,
                null,
                opties.ToArray());

            // The chosen text is handled on the main thread. A dismissed sheet returns null, which
            // matches no branch, so nothing happens.
            MainThread.BeginInvokeOnMainThread(() =>
            {
                if (action == AlbelioTranslations.AppResources.ScanCode)
                {
                    searchByQRCode(SearchModeFor.Normal);
                }
                else if (action == AlbelioTranslations.AppResources.EnterCode)
                {
                    searchByManualCode(SearchModeFor.Normal);
                }
                else if (action == AlbelioTranslations.AppResources.TransitNumber)
                {
                    searchByReference(SearchModeFor.Normal);
                }
                else if (action == AlbelioTranslations.AppResources.LastResultOfCode)
                {
                    searchByManualCodeLastPart(SearchModeFor.Normal);
                }
                else if (action == AlbelioTranslations.AppResources.Advanced)
                {
                    searchForTransit(TransitsToShowEnum.All, SearchModeFor.Normal);
                }
                else if (action == AlbelioTranslations.AppResources.EnterOnMap)
                {
                    searchOnPlan(SearchModeFor.Normal);
                }
            });
        }

        /// <summary>
        /// Map lookup that routes a found transit by worksheet type: Construction goes to
        /// showTransitDev with the given mode, Marker goes to addTransitToPlan. The mode only
        /// matters on the Construction path.
        /// </summary>
        private void searchOnPlan(SearchModeFor searchMode = SearchModeFor.Normal)
        {
            MarkerFinderWebPage markerFindPage = new MarkerFinderWebPage();
            markerFindPage.ServiceLocationNumber = Worksheet.LocationCode;
            markerFindPage.MarkerSelected += async (sender, e) =>
            {
                await markerFindPage.Navigation.PopModalAsync(false);
                TransitDef transit = TransitRepository.FindDefByCodeAndLocation(e.TransitCode, Worksheet.LocationCode);
                if (transit != null)
                {
                    if (transitsOnWorksheetType == TransitsOnWorksheetType.Construction)
                    {
                        showTransitDev(transit, searchMode);
                    }
                    else if (transitsOnWorksheetType == TransitsOnWorksheetType.Marker)
                    {
                        addTransitToPlan(transit);
                    }
                }
                else
                {
                    await Application.Current.MainPage.DisplayAlert(
                        AlbelioTranslations.AppResources.Transit,
                        AlbelioTranslations.AppResources.TransitNotFound,
                        AlbelioTranslations.AppResources.Ok);
                }
            };

            Navigation.PushModalAsync(markerFindPage);
        }

        /// <summary>
        /// Opens the scanner, wrapped in a NavigationPage, unless one is already open. The scanned
        /// text goes through QRHelper.Strip before the code lookup in the worksheet's location.
        /// </summary>
        private async void searchByQRCode(SearchModeFor searchMode = SearchModeFor.Normal)
        {
            if (scanPage == null)
            {
                scanPage = new ZXingScannerPage();
                // Local to this scan session. Only the first result pops the scanner and runs a
                // lookup, and later results from the same page are ignored.
                bool scanHandled = false;
                scanPage.OnScanResult += (sender, result) =>
                {
                    // Result handling is moved to the main thread because it pops and pushes pages
                    // and shows alerts.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        if (scanHandled)
                        {
                            return;
                        }

                        scanHandled = true;
                        Navigation.PopModalAsync();

                        TransitDef transit = TransitRepository.FindDefByCodeAndLocation(QRHelper.Strip(result.Text), Worksheet.LocationCode);
                        if (transit != null)
                        {
                            if (transitsOnWorksheetType == TransitsOnWorksheetType.Construction)
                            {
                                showTransitDev(transit, searchMode);
                            }
                            else if (transitsOnWorksheetType == TransitsOnWorksheetType.Marker)
                            {
                                addTransitToPlan(transit);
                            }
                        }
                        else
                        {
                            Application.Current.MainPage.DisplayAlert(
                                AlbelioTranslations.AppResources.Transit,
                                AlbelioTranslations.AppResources.TransitNotFound,
                                AlbelioTranslations.AppResources.Ok);
                        }
                    });
                };

                // Clearing the field when the scanner leaves the screen lets the next
                // searchByQRCode call open a new one.
                scanPage.Disappearing += (sender, e) =>
                {
                    scanPage = null;
                };

                await Navigation.PushModalAsync(new NavigationPage(scanPage));
            }
        }

        /// <summary>
        /// Text prompt for an exact transit code in the worksheet's location. A match is routed by
        /// worksheet type on the main thread, and no match shows the not-found alert.
        /// </summary>
        private async void searchByManualCode(SearchModeFor searchMode = SearchModeFor.Normal)
        {
            string action = await Application.Current.MainPage.DisplayPromptAsync(
                AlbelioTranslations.AppResources.EnterCode,
                AlbelioTranslations.AppResources.EnterCode,
                "OK",
                "Cancel", keyboard: Keyboard.Text);
            if (!string.IsNullOrWhiteSpace(action))
            {
                var transitCode = action;
                TransitDef transit = TransitRepository.FindDefByCodeAndLocation(transitCode, Worksheet.LocationCode);
                if (transit != null)
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        if (transitsOnWorksheetType == TransitsOnWorksheetType.Construction)
                        {
                            showTransitDev(transit, searchMode);
                        }
                        else if (transitsOnWorksheetType == TransitsOnWorksheetType.Marker)
                        {
                            addTransitToPlan(transit);
                        }
                    });
                }
                else
                {
                    await Application.Current.MainPage.DisplayAlert(
                        AlbelioTranslations.AppResources.Transit,
                        AlbelioTranslations.AppResources.TransitNotFound,
                        AlbelioTranslations.AppResources.Ok);
                }
            }
        }

        /// <summary>
        /// Same flow as searchByManualCode, but uses FindDefByCodeLastPartAndLocation in place of
        /// the exact-code lookup.
        /// </summary>
        private async void searchByManualCodeLastPart(SearchModeFor searchMode = SearchModeFor.Normal)
        {
            string action = await Application.Current.MainPage.DisplayPromptAsync(
                AlbelioTranslations.AppResources.EnterCode,
                AlbelioTranslations.AppResources.EnterCode,
                "OK",
                "Cancel", keyboard: Keyboard.Text);
            if (!string.IsNullOrWhiteSpace(action))
            {
                var transitCode = action;
                TransitDef transit = TransitRepository.FindDefByCodeLastPartAndLocation(transitCode, Worksheet.LocationCode);
                if (transit != null)
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        if (transitsOnWorksheetType == TransitsOnWorksheetType.Construction)
                        {
                            showTransitDev(transit, searchMode);
                        }
                        else if (transitsOnWorksheetType == TransitsOnWorksheetType.Marker)
                        {
                            addTransitToPlan(transit);
                        }
                    });
                }
                else
                {
                    await Application.Current.MainPage.DisplayAlert(
                        AlbelioTranslations.AppResources.Transit,
                        AlbelioTranslations.AppResources.TransitNotFound,
                        AlbelioTranslations.AppResources.Ok);
                }
            }
        }

        /// <summary>
        /// A transit number can match several definitions. They are grouped by Floor for the
        /// SelectTransitPage. For example, matches on floors "0", "0" and "1" become two groups of
        /// two and one, each group's Location set to its floor. With no matches the page still
        /// opens, with no groups.
        /// </summary>
        private async void searchByReference(SearchModeFor searchMode = SearchModeFor.Normal)
        {
            string referenceId = await Application.Current.MainPage.DisplayPromptAsync(
                AlbelioTranslations.AppResources.EnterTransitNumber,
                AlbelioTranslations.AppResources.EnterTransitNumber,
                "OK",
                "Cancel", keyboard: Keyboard.Numeric);
            if (!string.IsNullOrWhiteSpace(referenceId))
            {
                var transitDefs = TransitRepository.FindMultipleDefByReferenceAndLocation(referenceId, Worksheet.LocationCode);
                IEnumerable<IGrouping<string, TransitDef>> grouped_by_floor = transitDefs.GroupBy(x => x.Floor);

                List<GroupedTransits> groupedTransitsList = new List<GroupedTransits>();

                foreach (var grouped_transits in grouped_by_floor)
                {
                    var group = new GroupedTransits();
                    group.AddRange(grouped_transits.ToList());
                    group.Location = grouped_transits.Key;
                    groupedTransitsList.Add(group);
                }

                SelectTransitPage selectTransitPage = new SelectTransitPage();
                selectTransitPage.GroupedTransits = groupedTransitsList;
                // The selected transit is read when the picker leaves the screen. If nothing was
                // chosen, the handler only drops its reference to the page.
                selectTransitPage.Disappearing += (sender, e) =>
                {
                    TransitDef transit = selectTransitPage.SelectedTransit;
                    if (selectTransitPage.SelectedTransit != null)
                    {
                        if (transitsOnWorksheetType == TransitsOnWorksheetType.Construction)
                        {
                            showTransitDev(transit, searchMode);
                        }
                        else if (transitsOnWorksheetType == TransitsOnWorksheetType.Marker)
                        {
                            addTransitToPlan(transit);
                        }
                    }

                    selectTransitPage = null;
                };

                await Navigation.PushModalAsync(selectTransitPage, true);
            }
        }

        /// <summary>
        /// Normal mode shows the definition read-only in a TransitPage and, if it closes with the
        /// edit option still on, hands a mapped TransitInput to addTransitFromSearch. Copy mode
        /// builds a new input from the definition and opens it straight in the wizard. Any other
        /// mode does nothing.
        /// </summary>
        private void showTransitDev(TransitDef transitDev, SearchModeFor searchMode = SearchModeFor.Normal)
        {
            switch (searchMode)
            {
                case SearchModeFor.Normal:
                    if (openTransitPage != null)
                    {
                        openTransitPage = null;
                    }

                    ServiceOrder so = ServiceOrderRepository.FindBySo(Worksheet.Service_Order_No);

                    openTransitPage = new TransitPage
                    {
                        ShowEditButton = true,
                        ServiceOrder = so,
                        Transit = new TransitDefViewModel
                        {
                            Transit = transitDev,
                        },
                    };

                    // Same close rule as in copySurveyToNewTransit: act once, only when CanClose
                    // is true, and only take over the transit when ShowEditButton is still true.
                    openTransitPage.Disappearing += async (e, k) =>
                    {
                        if (openTransitPage != null && openTransitPage.CanClose)
                        {
                            var showEdit = openTransitPage.ShowEditButton;
                            openTransitPage = null;
                            if (showEdit)
                            {
                                addTransitFromSearch(MapperInstance.Instance.Mapper.Map<TransitInput>(transitDev));
                            }
                        }
                    };

                    Navigation.PushModalAsync(openTransitPage, true);
                    break;
                case SearchModeFor.Copy:
                    // The copy is added to Worksheet.Transits before the wizard is shown. It
                    // therefore stays in the list whatever the wizard does, and the list is
                    // rebuilt on close either way.
                    TransitInputViewModel vm = CopyTransitHelper.CopyToNewTransitInputViewModel(transitDev, Worksheet, false);
                    var transitPage = new NewTransitWizardPage();
                    transitPage.TransitInputViewModel = vm;
                    transitPage.WorksheetViewModel = Worksheet;
                    Worksheet.Transits.Add(vm);
                    Navigation.PushModalAsync(transitPage);
                    transitPage.OnClosing += (sender2, e2) =>
                    {
                        // A non-blank Code after the wizard closes counts as a completed transit,
                        // and subscribers get the worksheet with the "worksheet_ready_for_save"
                        // message.
                        if (!string.IsNullOrWhiteSpace(vm.Transit.Code))
                        {
                            // ask for save
                            MessagingCenter.Send(Application.Current, "worksheet_ready_for_save", Worksheet);
                            transitPage = null;
                        }

                        OnAppearing();
                    };
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Copies an existing input, either the tapped row or the worksheet's last entry. The copy
        /// is added to Worksheet.Transits, opened in the wizard, and closing follows the same
        /// save-message and rebuild rule as the copy branch of showTransitDev.
        /// </summary>
        private void showTransitInput(TransitInput transitInput)
        {
            TransitInputViewModel vm = CopyTransitHelper.CopyToNewTransitInputViewModel(transitInput, Worksheet);
            var transitPage = new NewTransitWizardPage();
            transitPage.TransitInputViewModel = vm;
            transitPage.WorksheetViewModel = Worksheet;
            Worksheet.Transits.Add(vm);
            Navigation.PushModalAsync(transitPage);
            transitPage.OnClosing += (sender2, e2) =>
            {
                if (!string.IsNullOrWhiteSpace(vm.Transit.Code))
                {
                    // ask for save
                    MessagingCenter.Send(Application.Current, "worksheet_ready_for_save", Worksheet);
                    transitPage = null;
                }

                OnAppearing();
            };
        }

        /// <summary>
        /// Marker path: turns a definition into a new local transit input on this worksheet and
        /// opens TransitToPlanWizardPage. The input joins Worksheet.Transits before the page opens.
        /// </summary>
        public void addTransitToPlan(TransitDef def)
        {
            TransitToPlanWizardPage transitPage = new TransitToPlanWizardPage();
            var transitInput = MapperInstance.Instance.Mapper.Map<TransitInput>(def);

            TransitInputViewModel vm = new TransitInputViewModel();
            vm.Transit = transitInput;

            vm.Transit.Service_Order_No = Worksheet.Service_Order_No;
            // Clearing Key and marking the record New makes it a fresh local record. Its LocalGuid
            // is a new GUID in "N" format (32 hex digits, no hyphens), and GuidReference ties it
            // to the worksheet's own LocalGuid.
            vm.Transit.Key = null;
            vm.Transit.GuidReference = Worksheet.Worksheet.LocalGuid;
            vm.Transit.RecordStatus = LocalRecordStatus.New;
            vm.Transit.LocalGuid = Guid.NewGuid().ToString("N");
            vm.Transit.TransitsOnWorksheetType = TransitsOnWorksheetType;

            transitPage.TransitInputViewModel = vm;
            transitPage.WorksheetViewModel = Worksheet;
            Worksheet.Transits.Add(vm);
            Navigation.PushModalAsync(transitPage);
            transitPage.OnClosing += (sender2, e2) =>
            {
                if (!string.IsNullOrWhiteSpace(vm.Transit.Code))
                {
                    // ask for save
                    MessagingCenter.Send(Application.Current, "worksheet_ready_for_save", Worksheet);
                    transitPage = null;
                }

                OnAppearing();
            };
        }

        /// <summary>
        /// Does nothing if a transit with the same Code is already on the worksheet. Otherwise it
        /// builds a new local input linked to the worksheet, copies unfinished units, the latest
        /// before and after pictures and the marker, and passes the result to pageDeterminer.
        /// </summary>
        private void addTransitFromSearch(TransitInput transitInput)
        {
            TransitInputViewModel transitInputViewModel = Worksheet.Transits.Find(x => x.Transit.Code == transitInput.Code);
            if (transitInputViewModel == null)
            {
                transitInputViewModel = new TransitInputViewModel();
                transitInputViewModel.Transit = transitInput;

                transitInputViewModel.Transit.Service_Order_No = Worksheet.Service_Order_No;
                transitInputViewModel.Transit.Key = null;
                transitInputViewModel.Transit.GuidReference = Worksheet.Worksheet.LocalGuid;
                transitInputViewModel.Transit.RecordStatus = LocalRecordStatus.New;

                // The new LocalGuid is set before the units, pictures and marker below, because
                // they take it as their GuidReference.
                transitInputViewModel.Transit.LocalGuid = Guid.NewGuid().ToString("N");

                transitInputViewModel.Transit.TransitsOnWorksheetType = TransitsOnWorksheetType;

                // copy unit and pictures of status older than GEREED

                var transitStatus = transitInputViewModel.Transit.Status;
                // The earlier status is saved before it is overwritten with Open, because the
                // branch below depends on it.
                transitInputViewModel.Transit.Status = TransitStatus.Open;
                // For example, a definition with status Ready gets Last_Step 0, and no units or
                // pictures are copied. Any status other than Ready or WaitingForTransitLeader
                // copies unfinished units and the latest pictures.
                if (transitStatus == TransitStatus.Ready || transitStatus == TransitStatus.WaitingForTransitLeader)
                {
                    transitInputViewModel.Transit.Last_Step = 0;
                }
                else
                {
                    var unitsDef = UnitRepository.FindDefByTransit(transitInput.Code);
                    transitInputViewModel.UnitsInputs = new List<UnitInput>();

                    // Only units with Finished false are carried over. Each gets a null Key, New
                    // status and its own LocalGuid.
                    foreach (var unit in unitsDef.FindAll(x => !x.Finished))
                    {
                        var unitInput = MapperInstance.Instance.Mapper.Map<UnitInput>(unit);

                        unitInput.Key = null;
                        unitInput.RecordStatus = LocalRecordStatus.New;
                        unitInput.LocalGuid = Guid.NewGuid().ToString("N");
                        // Keeps the unit's first line number when there is one. Original_Line
                        // 10000 stays 10000, while Original_Line 0 with Last_Line_No 30000 gives
                        // 30000. UnitDefLine always records Last_Line_No.
                        unitInput.Original_Line = unit.Original_Line > 0 ? unit.Original_Line : unit.Last_Line_No;
                        unitInput.UnitDefLine = unit.Last_Line_No;
                        unitInput.GuidReference = transitInputViewModel.Transit.LocalGuid;

                        transitInputViewModel.UnitsInputs.Add(unitInput);
                    }

                    List<TransitPicture> transitPictures = TransitPictureRepository.FindDefByTransit(transitInput.Code);
                    transitInputViewModel.Pictures = new List<TransitPicture>();

                    List<TransitPicture> picturesToAdd = new List<TransitPicture>();

                    var pictureBefore = transitPictures.FindAll(x => x.Document_Type == "BEFORE").OrderBy(x => x.Line).LastOrDefault();
                    if (pictureBefore != null)
                    {
                        picturesToAdd.Add(pictureBefore);
                    }

                    var pictureAfter = transitPictures.FindAll(x => x.Document_Type == "AFTER").OrderBy(x => x.Line).LastOrDefault();
                    if (pictureAfter != null)
                    {
                        picturesToAdd.Add(pictureAfter);
                    }

                    foreach (TransitPicture picture in picturesToAdd)
                    {
                        picture.IsCopied = picture.Line > 0 || picture.Key.Contains(";") ? true : false;
                        picture.Key = null;
                        picture.RecordStatus = LocalRecordStatus.New;
                        picture.LocalGuid = Guid.NewGuid().ToString("N");
                        picture.GuidReference = transitInputViewModel.Transit.LocalGuid;
                        transitInputViewModel.Pictures.Add(picture);
                    }
                }

                // A marker stored under the same code is carried along as a new record, linked to
                // the new transit's LocalGuid.
                transitInputViewModel.Marker = MarkerRepository.FindByCode(transitInput.Code);
                if (transitInputViewModel.Marker != null)
                {
                    transitInputViewModel.Marker.LocalGuid = Guid.NewGuid().ToString("N");
                    transitInputViewModel.Marker.GuidReference = transitInputViewModel.Transit.LocalGuid;
                    transitInputViewModel.Marker.RecordStatus = LocalRecordStatus.New;
                }

                pageDeterminer(transitInputViewModel);
            }
        }

        /// <summary>
        /// Chooses the editor from Worksheet.OrderType. "ONDERHOUD" with a transit that is not Open
        /// opens TransitServicePage; anything else opens NewTransitWizardPage. Because
        /// addTransitFromSearch always sets Open, its transits always reach the wizard, while
        /// searchForTransit keeps the found status and can reach the service page.
        /// </summary>
        private ContentPage pageDeterminer(TransitInputViewModel transitInputViewModel)
        {
            string ordertype = Worksheet.OrderType;

            if (ordertype.Equals("ONDERHOUD") && transitInputViewModel.Transit.Status == TransitStatus.Open)
            {
                ordertype = "";
            }

            if (ordertype == "ONDERHOUD")
            {
                var servicePage = new TransitServicePage();
                servicePage.TransitInputViewModel = transitInputViewModel;
                servicePage.WorksheetViewModel = Worksheet;
                // In both branches the input joins Worksheet.Transits before its page opens, so
                // the rebuild on close lists it.
                Worksheet.Transits.Add(transitInputViewModel);
                Navigation.PushModalAsync(servicePage);
                servicePage.OnClosing += (sender2, e2) =>
                {
                    if (!string.IsNullOrWhiteSpace(transitInputViewModel.Transit.Code))
                    {
                        // ask for save
                        MessagingCenter.Send(Application.Current, "worksheet_ready_for_save", Worksheet);
                        servicePage = null;
                    }

                    OnAppearing();
                };

                // Switching from the service page to full editing sets Last_Step to 1 and opens
                // the wizard on the same view model. That wizard follows the same save-message and
                // rebuild rule when it closes.
                servicePage.EditTransit += (sender2, e2) =>
                {
                    transitInputViewModel.Transit.Last_Step = 1;

                    var transitPage = new NewTransitWizardPage();
                    transitPage.TransitInputViewModel = transitInputViewModel;
                    transitPage.WorksheetViewModel = Worksheet;
                    transitPage.OnClosing += (sender3, e3) =>
                    {
                        if (!string.IsNullOrWhiteSpace(transitInputViewModel.Transit.Code))
                        {
                            // ask for save
                            MessagingCenter.Send(Application.Current, "worksheet_ready_for_save", Worksheet);
                            transitPage = null;
                        }

                        OnAppearing();
                    };
                    Navigation.PushModalAsync(transitPage);
                };
            }
            else
            {
                var transitPage = new NewTransitWizardPage();
                transitPage.TransitInputViewModel = transitInputViewModel;
                transitPage.WorksheetViewModel = Worksheet;
                Worksheet.Transits.Add(transitInputViewModel);
                Navigation.PushModalAsync(transitPage);
                transitPage.OnClosing += (sender2, e2) =>
                {
                    if (!string.IsNullOrWhiteSpace(transitInputViewModel.Transit.Code))
                    {
                        // ask for save
                        MessagingCenter.Send(Application.Current, "worksheet_ready_for_save", Worksheet);
                        transitPage = null;
                    }

                    OnAppearing();
                };
            }

            return new NewTransitWizardPage();
        }

        /// <summary>
        /// Construction worksheets search open transits, and Marker worksheets search transits not
        /// yet on the plan. Any other type does nothing.
        /// </summary>
        private void openTransits_Clicked(object sender, EventArgs e)
        {
            if (TransitsOnWorksheetType == TransitsOnWorksheetType.Construction)
            {
                searchForTransit(TransitsToShowEnum.Open);
            }
            else if (TransitsOnWorksheetType == TransitsOnWorksheetType.Marker)
            {
                searchForTransit(TransitsToShowEnum.NotOnPlan);
            }
        }

        /// <summary>
        /// Opens one search page at a time. When it closes, the selection is routed by the captured
        /// transitsToShow: All goes to showTransitDev with searchMode, NotOnPlan to
        /// addTransitToPlan, and Open builds a new input. Every branch clears searchPage.
        /// </summary>
        private void searchForTransit(TransitsToShowEnum transitsToShow, SearchModeFor searchMode = SearchModeFor.Normal)
        {
            if (searchPage == null)
            {
                searchPage = new SearchOpenTransitsPage
                {
                    Worksheet = Worksheet,
                    TransitsToShow = transitsToShow
                };

                searchPage.Disappearing += (e, k) =>
                {
                    if (searchPage.SelectedTransitDef != null)
                    {
                        if (transitsToShow == TransitsToShowEnum.All)
                        {
                            showTransitDev(searchPage.SelectedTransitDef, searchMode);
                            searchPage = null;
                        }
                        else if (transitsToShow == TransitsToShowEnum.NotOnPlan)
                        {
                            addTransitToPlan(searchPage.SelectedTransitDef);
                            searchPage = null;
                        }
                        else if (transitsToShow == TransitsToShowEnum.Open)
                        {
                            // A transit already on the worksheet, matched by Code, only closes the
                            // search, with no duplicate and no page.
                            if (Worksheet.Transits.Find(x => x.Transit.Code == searchPage.SelectedTransitDef.Code) == null)
                            {
                                // Same construction as addTransitFromSearch, with these
                                // differences: the found status is kept, InternalKey is also
                                // cleared, unfinished units are copied whatever the status, and
                                // only WaitingForTransitLeader skips the pictures and resets
                                // Last_Step to 0.
                                TransitInputViewModel vm = new TransitInputViewModel
                                {
                                    Transit = MapperInstance.Instance.Mapper.Map<TransitInput>(searchPage.SelectedTransitDef),
                                };

                                vm.Transit.Service_Order_No = Worksheet.Service_Order_No;
                                vm.Transit.Key = null;
                                vm.Transit.GuidReference = Worksheet.Worksheet.LocalGuid;
                                vm.Transit.LocalGuid = Guid.NewGuid().ToString("N");
                                vm.Transit.RecordStatus = LocalRecordStatus.New;

                                vm.Transit.TransitsOnWorksheetType = TransitsOnWorksheetType;

                                var unitsDef = UnitRepository.FindDefByTransit(vm.Transit.Code).FindAll(x => !x.Finished);
                                vm.UnitsInputs = new List<UnitInput>();

                                foreach (var unit in unitsDef)
                                {
                                    var unitInput = MapperInstance.Instance.Mapper.Map<UnitInput>(unit);

                                    unitInput.Key = null;
                                    unitInput.InternalKey = null;
                                    unitInput.RecordStatus = LocalRecordStatus.New;
                                    unitInput.LocalGuid = Guid.NewGuid().ToString("N");
                                    unitInput.GuidReference = vm.Transit.LocalGuid;
                                    // Original_Line falls back to Last_Line_No when the
                                    // definition's Original_Line is not positive, as in
                                    // addTransitFromSearch.
                                    unitInput.Original_Line = unit.Original_Line > 0 ? unit.Original_Line : unit.Last_Line_No;
                                    unitInput.UnitDefLine = unit.Last_Line_No;

                                    vm.UnitsInputs.Add(unitInput);
                                }

                                if (vm.Transit.Status != TransitStatus.WaitingForTransitLeader)
                                {
                                    List<TransitPicture> transitPictures = TransitPictureRepository.FindDefByTransit(vm.Transit.Code);
                                    vm.Pictures = new List<TransitPicture>();

                                    List<TransitPicture> picturesToAdd = new List<TransitPicture>();

                                    var pictureBefore = transitPictures.FindAll(x => x.Document_Type == "BEFORE").OrderBy(x => x.Line).LastOrDefault();
                                    if (pictureBefore != null)
                                    {
                                        picturesToAdd.Add(pictureBefore);
                                    }

                                    var pictureAfter = transitPictures.FindAll(x => x.Document_Type == "AFTER").OrderBy(x => x.Line).LastOrDefault();
                                    if (pictureAfter != null)
                                    {
                                        picturesToAdd.Add(pictureAfter);
                                    }

                                    foreach (TransitPicture picture in picturesToAdd)
                                    {
                                        // IsCopied is worked out from Line and the old Key before
                                        // Key is cleared, as in addTransitFromSearch.
                                        picture.IsCopied = picture.Line > 0 || picture.Key.Contains(";") ? true : false;
                                        picture.Key = null;
                                        picture.RecordStatus = LocalRecordStatus.New;
                                        picture.LocalGuid = Guid.NewGuid().ToString("N");
                                        picture.GuidReference = vm.Transit.LocalGuid;
                                        vm.Pictures.Add(picture);
                                    }
                                }
                                else
                                {
                                    vm.Transit.Last_Step = 0;
                                }

                                vm.Marker = MarkerRepository.FindByCode(vm.Transit.Code);
                                if (vm.Marker != null)
                                {
                                    vm.Marker.LocalGuid = Guid.NewGuid().ToString("N");
                                    vm.Marker.GuidReference = vm.Transit.LocalGuid;
                                    vm.Marker.RecordStatus = LocalRecordStatus.New;
                                }

                                // The field is cleared only after everything that reads
                                // searchPage.SelectedTransitDef is finished, since those reads go
                                // through this field.
                                searchPage = null;

                                pageDeterminer(vm);
                            }
                            else
                            {
                                searchPage = null;
                            }
                        }
                    }
                    else
                    {
                        searchPage = null;
                    }
                };
                Navigation.PushModalAsync(searchPage);
            }
        }

        /// <summary>
        /// Offers every search route in copy mode, plus copying the worksheet's most recent input.
        /// On Construction worksheets found definitions reach the copy branch of showTransitDev,
        /// while on Marker worksheets they still go to addTransitToPlan.
        /// </summary>
        private async void copyButton_Clicked(object sender, EventArgs e)
        {
            string action = await Application.Current.MainPage.DisplayActionSheet(
                "Hoe wil je kopieren?",
                AlbelioTranslations.AppResources.Cancel,
                null,
                AlbelioTranslations.AppResources.ScanCode,
                AlbelioTranslations.AppResources.TransitNumber,
                AlbelioTranslations.AppResources.Advanced,
                AlbelioTranslations.AppResources.EnterOnMap,
                AlbelioTranslations.AppResources.CopyFromLastInput);

            // Handled on the main thread, like findButton_Clicked. A dismissed sheet matches no
            // branch.
            MainThread.BeginInvokeOnMainThread(() =>
            {
                if (action == AlbelioTranslations.AppResources.ScanCode)
                {
                    searchByQRCode(SearchModeFor.Copy);
                }
                else if (action == AlbelioTranslations.AppResources.EnterCode)
                {
                    searchByManualCode(SearchModeFor.Copy);
                }
                else if (action == AlbelioTranslations.AppResources.TransitNumber)
                {
                    searchByReference(SearchModeFor.Copy);
                }
                else if (action == AlbelioTranslations.AppResources.LastResultOfCode)
                {
                    searchByManualCodeLastPart(SearchModeFor.Copy);
                }
                else if (action == AlbelioTranslations.AppResources.Advanced)
                {
                    searchForTransit(TransitsToShowEnum.All, SearchModeFor.Copy);
                }
                else if (action == AlbelioTranslations.AppResources.EnterOnMap)
                {
                    searchOnPlan(SearchModeFor.Copy);
                }
                else if (action == AlbelioTranslations.AppResources.CopyFromLastInput)
                {
                    // Copies the last element of Worksheet.Transits, which is usually the most
                    // recently added one, since additions here append to the list. A null or empty
                    // list shows the NoTransits alert instead.
                    if (Worksheet.Transits != null && Worksheet.Transits.Any())
                    {
                        TransitInputViewModel fromLastInput = Worksheet.Transits.Last();
                        showTransitInput(fromLastInput.Transit);
                    }
                    else
                    {
                        Application.Current.MainPage.DisplayAlert(
                            AlbelioTranslations.AppResources.Worksheet,
                            AlbelioTranslations.AppResources.NoTransits,
                            AlbelioTranslations.AppResources.Ok);
                    }
                }
            });
        }
    }
}
