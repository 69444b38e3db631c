/*
 * Lets the user find a transit definition in one of five ways: scanning a QR code, typing a full
 * code, typing the last part of a code, typing a transit number, or browsing a search page. Each
 * typed or scanned lookup goes to TransitRepository, filtered by lastLocationNo. A found
 * definition opens in a modal TransitPage. When that page closes, the user can choose to turn a
 * copy into a new transit input. The scanPage, searchPage and openTransitPage fields hold the open
 * modal pages, and each is cleared again when its page disappears.
 */
using System;
using System.Net.Http;
using System.Runtime.CompilerServices;

using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;
using Microsoft.Maui.Graphics;
using Albelio.Solrimex.Mobile.Controls;
using Albelio.Solrimex.Mobile.Models;
using Albelio.Solrimex.Mobile.Repositories;
using Albelio.Solrimex.Mobile.ViewModels;
using Albelio.Solrimex.Api;

using Albelio.Solrimex.Mobile.Helpers;
using Albelio.Solrimex.Mobile.Pages;
using Albelio.Solrimex.MobileMaui.Pages;
using Albelio.Solrimex.Mobile.Common;

namespace Albelio.Solrimex.Mobile.Views.Markers
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MarkersDashboardView : ContentView, IAlbelioTabPage
    {
        /// <summary>
        /// Location filter passed to each repository lookup in this view; it is set from outside,
        /// and a lookup uses whatever value it holds at that moment.
        /// </summary>
        public string lastLocationNo { get; set; }
        /// <summary>
        /// Non-null only while a scanner page is open, so a second press cannot push another
        /// scanner; the page's Disappearing handler resets it.
        /// </summary>
        ZXingScannerPage scanPage = null;

        AlbelioQROverlay overlay = null;

        /// <summary>
        /// Current transit detail page; its Disappearing handler reads CanClose from it before
        /// offering to update the worksheet.
        /// </summary>
        private Albelio.Solrimex.Mobile.Pages.TransitPage openTransitPage;
        /// <summary>
        /// Non-null only while the search page is open, which blocks opening a second one.
        /// </summary>
        private Albelio.Solrimex.Mobile.Pages.SearchOpenTransitsPage searchPage = null;
        

        public MarkersDashboardView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Called when the tab is shown; nothing is refreshed here.
        /// </summary>
        public void OnAppearing()
        {
        }

        /// <summary>
        /// The action sheet returns the chosen button's translated text, and each branch compares
        /// against the same resource string. Cancel or dismissing the sheet returns a value that
        /// matches none of them, so nothing happens.
        /// </summary>
        private async void openButton_Pressed(object sender, EventArgs e)
        {
            string action = await Application.Current.MainPage.DisplayActionSheet(AlbelioTranslations.AppResources.HowDoYouWantToSearch, AlbelioTranslations.AppResources.Cancel, null, AlbelioTranslations.AppResources.ScanCode, AlbelioTranslations.AppResources.EnterCode, AlbelioTranslations.AppResources.EnterTransitNumber, AlbelioTranslations.AppResources.LastResultOfCode, AlbelioTranslations.AppResources.Search);
            // Each branch pushes a page or shows a dialog, so the choice is acted on from the main
            // thread.
            Microsoft.Maui.ApplicationModel.MainThread.BeginInvokeOnMainThread(() =>
            {
                    if (action == AlbelioTranslations.AppResources.ScanCode)
                    {
                        searchByQRCode(SearchModeFor.Normal);
                    }
                    else if (action == AlbelioTranslations.AppResources.EnterCode)
                        searchByManualCode();
                    else if (action == AlbelioTranslations.AppResources.EnterTransitNumber)
                        searchByReference();
                    else if (action == AlbelioTranslations.AppResources.LastResultOfCode)
                        searchByManualCodeLastPart();
                    else if (action == AlbelioTranslations.AppResources.Search)
                        searchForTransit(true, SearchModeFor.Normal);
                });
        }

        private async void searchByQRCode(SearchModeFor searchMode = SearchModeFor.Normal)
        {
            if (scanPage == null)
            {
                scanPage = new ZXingScannerPage();

                // Captured by the handler below and created fresh for each scanner page, so each
                // scan session accepts exactly one result.
                bool scanHandled = false;
                scanPage.OnScanResult += (sender, result) =>
                {
                    // Navigation and alerts must run on the UI thread, so the result is handled
                    // through the dispatcher.
                    Dispatcher.Dispatch(() =>
                    {
                        // The scanner reports a code until it closes; only the first is used.
                        if (scanHandled)
                        {
                            return;
                        }
                        scanHandled = true;
                        // Closing the scanner raises Disappearing, which clears scanPage so the
                        // next press can open a new scanner.
                        Navigation.PopModalAsync();

                        // Scanned text goes through QRHelper.Strip before the lookup, unlike typed
                        // codes in searchByManualCode, which are passed as entered.
                        TransitDef transitDef = TransitRepository.FindDefByCodeAndLocation(QRHelper.Strip(result.Text), lastLocationNo);

                        if (transitDef != null)
                        {
                            showTransitDev(transitDef);
                        }
                        else
                        {
                            Application.Current.MainPage.DisplayAlert(AlbelioTranslations.AppResources.Transit, AlbelioTranslations.AppResources.TransitNotFound, AlbelioTranslations.AppResources.Ok);
                        }
                    });

                };

                scanPage.Disappearing += (sender, e) =>
                {
                    scanPage = null;
                };

                // The scanner is wrapped in a NavigationPage before it is shown modally.
                await Navigation.PushModalAsync(new NavigationPage(scanPage));
            }

        }

        /// <summary>
        /// Prompts for a full code. Cancelled or blank input ends the method without a lookup; a
        /// miss shows the "not found" alert.
        /// </summary>
        private async void searchByManualCode()
        {
            TransitDef transitDef;

            string input = await Application.Current.MainPage.DisplayPromptAsync(AlbelioTranslations.AppResources.EnterCode, AlbelioTranslations.AppResources.EnterCode);

            if (!string.IsNullOrWhiteSpace(input))
            {
                transitDef = TransitRepository.FindDefByCodeAndLocation(input, lastLocationNo);

                if (transitDef != null)
                {
                    Device.BeginInvokeOnMainThread(() => {
                        showTransitDev(transitDef);
                    });
                }
                else
                {
                    await Application.Current.MainPage.DisplayAlert(AlbelioTranslations.AppResources.Transit, AlbelioTranslations.AppResources.TransitNotFound, AlbelioTranslations.AppResources.Ok);
                }
            }
        }

        /// <summary>
        /// Same flow as searchByManualCode, but the repository matches only the last part of the
        /// code rather than the whole code.
        /// </summary>
        private async void searchByManualCodeLastPart()
        {
            TransitDef transitDef;

            string input = await Application.Current.MainPage.DisplayPromptAsync(AlbelioTranslations.AppResources.EnterCode, AlbelioTranslations.AppResources.EnterCode);

            if (!string.IsNullOrWhiteSpace(input))
            {
                transitDef = TransitRepository.FindDefByCodeLastPartAndLocation(input, lastLocationNo);

                if (transitDef != null)
                {
                    Device.BeginInvokeOnMainThread(() => {
                        showTransitDev(transitDef);
                    });
                }
                else
                {
                    await Application.Current.MainPage.DisplayAlert(AlbelioTranslations.AppResources.Transit, AlbelioTranslations.AppResources.TransitNotFound, AlbelioTranslations.AppResources.Ok);
                }
            }
        }

        private async void searchByReference()
        {
            TransitDef transitDef;

            // Uses a numeric keyboard, an empty initial value and -1, which sets no length limit.
            string input = await Application.Current.MainPage.DisplayPromptAsync(AlbelioTranslations.AppResources.EnterTransitNumber, AlbelioTranslations.AppResources.EnterTransitNumber, "OK", "Cancel", null, -1, Keyboard.Numeric, "");

            if (!string.IsNullOrWhiteSpace(input))
            {
                transitDef = TransitRepository.FindDefByReferenceAndLocation(input, lastLocationNo);

                if (transitDef != null)
                {
                    Device.BeginInvokeOnMainThread(() => {
                        showTransitDev(transitDef);
                    });
                }
                else
                {
                    await Application.Current.MainPage.DisplayAlert(AlbelioTranslations.AppResources.Transit, AlbelioTranslations.AppResources.TransitNotFound, AlbelioTranslations.AppResources.Ok);
                }
            }
        }

        /// <summary>
        /// Wraps the definition in a TransitDefViewModel, shows it modally, and on close may offer
        /// to create a new input from it.
        /// </summary>
        private void showTransitDev(TransitDef transitDev)
        {
            if (openTransitPage != null)
                openTransitPage = null;
            openTransitPage = new TransitPage
            {
                Transit = new TransitDefViewModel
                {
                    Transit = transitDev
                }
            };
            // The worksheet question is asked only if the page reports CanClose; otherwise the
            // field keeps the page and nothing further happens.
            openTransitPage.Disappearing += async (e, k) =>
            {
                if (openTransitPage.CanClose)
                {
                    openTransitPage = null;

                    // The {Code} placeholder in the translated question is replaced with the
                    // transit's code, so a transit coded A12 is shown by name.
                    if (await Application.Current.MainPage.DisplayAlert(AlbelioTranslations.AppResources.Edit, AlbelioTranslations.AppResources.UpdateTransitForWorksheetQuestion.Replace("{Code}", transitDev.Code), AlbelioTranslations.AppResources.Yes, AlbelioTranslations.AppResources.No))
                    {
                        // Mapper copies the definition's values into a TransitInput, so later
                        // changes do not touch the TransitDef that was shown.
                        addTransitFromSearch(MapperInstance.Instance.Mapper.Map<TransitInput>(transitDev));
                    }
                }
            };

            Navigation.PushModalAsync(openTransitPage, true);
        }
        /// <summary>
        /// Shows every transit (TransitsToShow All). The field is cleared on close whether or not a
        /// transit was picked.
        /// </summary>
        private void searchForTransit(bool allTransits, SearchModeFor searchMode = SearchModeFor.Normal)
        {
            if (searchPage == null)
            {
                searchPage = new SearchOpenTransitsPage() { TransitsToShow = TransitsToShowEnum.All };

                searchPage.Disappearing += (e, k) =>
                {
                    // A selection on the search page opens that definition's detail page right
                    // after the search page closes.
                    if (searchPage.SelectedTransitDef != null)
                    {
                        showTransitDev(searchPage.SelectedTransitDef);
                        searchPage = null;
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
        /// Turns a copied transit into a new local record. Clearing Key and giving a fresh
        /// LocalGuid (32 hex digits, "N" format) keeps it from being confused with the record it
        /// was copied from. The ADDED and NEW statuses then mark it as a new, unsent entry.
        /// </summary>
        private void addTransitFromSearch(TransitInput transitInput)
        {
            TransitInputViewModel enteredTransit = new TransitInputViewModel();

            enteredTransit.Transit = transitInput;
            enteredTransit.Transit.Key = null;
            enteredTransit.Transit.RecordStatus = LocalRecordStatus.ADDED;
            enteredTransit.Transit.LocalGuid = Guid.NewGuid().ToString("N");
            enteredTransit.Transit.Status = TransitStatus.NEW;
        }

        private void sendButton_Pressed(object sender, EventArgs e)
        {
        }

        private void listView_ItemSelected(Object sender, SelectedItemChangedEventArgs e)
        {
        }
    }
}
