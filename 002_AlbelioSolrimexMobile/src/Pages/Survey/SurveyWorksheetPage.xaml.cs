/*
 * Lists the survey entries of one worksheet location and lets the user add, open, remove or view
 * them, or start a new one by copying an existing transit. Every path that starts an entry builds
 * a TransitInputViewModel, gives it a generated code, hands it to a NewSurveyWizardPage together
 * with the shared WorksheetViewModel, and pushes that wizard. The Disappearing handler on each
 * wizard clears the wizardPage field and calls OnAppearing, which rebuilds the list from
 * WorksheetViewModel.Transits. The copy paths first find a source transit by scan, typed code,
 * reference, search page or plan marker.
 */
using AutoMapper;
using Albelio.Solrimex.Mobile.Common;
using Albelio.Solrimex.Mobile.Controls;
using Albelio.Solrimex.Mobile.Helpers;
using Albelio.Solrimex.Mobile.Models;
using Albelio.Solrimex.Mobile.Pages.LocationComponents;
using Albelio.Solrimex.Mobile.Repositories;
using Albelio.Solrimex.Mobile.ViewModels;
using Albelio.Solrimex.MobileMaui;
using Albelio.Solrimex.MobileMaui.Pages;
using AlbelioTranslations;
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Platform;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Albelio.Solrimex.Mobile.Pages.Survey;
using Api = Albelio.Solrimex.Api;

public partial class SurveyWorksheetPage : ContentPage
{
    public SurveyWorksheetPage()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Shared with every wizard page this page opens, so changes made in the wizard show up here
    /// when OnAppearing rebuilds the list. It must be set before the page appears.
    /// </summary>
    public WorksheetViewModel WorksheetViewModel { get; set; }

    /// <summary>
    /// Rows shown in listView, rebuilt on each OnAppearing. It is assigned on a background task and
    /// bound on the main thread.
    /// </summary>
    List<SurveyLine> openSurveys;

    /// <summary>
    /// Non-null while a wizard opened from here is on screen; newButton_Clicked checks it so a
    /// second tap does not push a second wizard.
    /// </summary>
    NewSurveyWizardPage wizardPage;

    TransitPage openTransitPage;

    /// <summary>
    /// Held while the scanner is shown so searchByQRCode opens at most one scanner; cleared when
    /// the scanner disappears.
    /// </summary>
    ZXingScannerPage scanPage;

    AlbelioQROverlay overlay;

    /// <summary>
    /// Held while the search page is open; its Disappearing handler reads the selection from it and
    /// then clears it.
    /// </summary>
    SearchOpenTransitsPage searchPage;

    protected override void OnAppearing()
    {
        header.TitleLabel = AppResources.Survey + " " + WorksheetViewModel.LocationCode;
        // The mapping runs off the UI thread. Only the ItemsSource assignment is marshalled back
        // to the main thread, because bound controls must be changed there. The Select requires
        // WorksheetViewModel.Transits to be non-null.
        Task.Run(() =>
        {
            openSurveys = MapperInstance.Instance.Mapper.Map<List<SurveyLine>>(WorksheetViewModel.Transits.Select(x => x.Transit));
            MainThread.BeginInvokeOnMainThread(new Action(() =>
            {
                //============================================================
                // Bron locaties nieuw lijst toevoegen zorgde voor een fout
                // Omdat listView hem nog niet klaar had. Dus hierboven met
                // ItemsSource = null is de omweg
                //============================================================
                listView.ItemsSource = null;
                listView.ItemsSource = openSurveys;

            }));

        });
    }

    private void closeButton_Clicked(object sender, EventArgs e)
    {
        Navigation.PopAsync(true);
    }

    private void newButton_Clicked(object sender, EventArgs e)
    {
        if(wizardPage != null)
        {
            return;
        }
        // Example: a user name "ab. cd ef" becomes "AB.CDEF" after trimming, upper-casing and
        // removing spaces, then "ABCDEF" after removing dots, and is cut to "ABC". With no user or
        // a blank name the five-letter "UNSET" is kept whole. The same steps are repeated in
        // showTransitDev and showTransitInput.
        string initials = "UNSET";
        if (App.CurrentAuthenticationResult != null && !string.IsNullOrWhiteSpace(App.CurrentAuthenticationResult.Name))
        {
            initials = App.CurrentAuthenticationResult.Name.Trim().ToUpper().Replace(" ", "").Replace(".", "");
            if (initials.Length > 3)
            {
                initials = initials.Substring(0, 3);
            }
        }
        wizardPage = new NewSurveyWizardPage();
        wizardPage.WorksheetViewModel = WorksheetViewModel;
        // The code is "OP", the initials, and a twelve-digit local timestamp down to the second.
        // Two entries made in the same second by the same user therefore get the same code.
        // ItemTapped matches rows to view models by this code.
        wizardPage.TransitInputViewModel = new TransitInputViewModel
        {
            Transit = new TransitInput
            {
                Code = "OP" + initials + DateTime.Now.ToString("yyMMddHHmmss"),
                Location_code = WorksheetViewModel.LocationCode,
                RecordStatus = Api.LocalRecordStatus.Created,
                SyncStatus = Api.SyncStatus.Desynced,
                GuidReference = WorksheetViewModel.Worksheet.LocalGuid,
                Transit_Type = 1
            }
        };
        // The new transit is not added to the list here; the list is only created so the wizard
        // can work with it.
        if (wizardPage.WorksheetViewModel.Transits == null)
        {
            wizardPage.WorksheetViewModel.Transits = new List<TransitInputViewModel>();
        }
        wizardPage.Disappearing += (t, k) =>
        {
            this.wizardPage = null;
            this.OnAppearing();
        };
        Navigation.PushAsync(wizardPage);
    }

    private void listView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
    {
    }

    private async void listView_ItemTapped(object sender, ItemTappedEventArgs e)
    {
        SurveyLine surveyLine = (SurveyLine)e.Item;
        // Rows carry only mapped data, so the view model is found again by code. The first match
        // wins, and the result is null if nothing matches.
        TransitInputViewModel transitViewModel = WorksheetViewModel.Transits.Find(x => x.Transit.Code.Equals(surveyLine.Code));

        string action = await Microsoft.Maui.Controls.Application.Current.MainPage.DisplayActionSheet(
            AppResources.MakeYourChoice,
            AppResources.Cancel,
            AppResources.Remove,
            AppResources.Open,
            "Bekijken");

        // The Cancel button returns its own text, which matches no branch below. This check covers
        // a dismissal that returns no text at all.
        if(action == null)
        {
            return;

        }

        if (action == AppResources.Open)
        {
            // The status is set on the stored view model itself before the wizard opens, so it
            // stays Edited even if the wizard is left without changes.
            transitViewModel.Transit.RecordStatus = Api.LocalRecordStatus.Edited;
            wizardPage = new NewSurveyWizardPage();
            wizardPage.WorksheetViewModel = WorksheetViewModel;
            wizardPage.TransitInputViewModel = transitViewModel;
            wizardPage.Disappearing += (s, k) =>
            {
                this.wizardPage = null;
                this.OnAppearing();
            };
            Navigation.PushAsync(wizardPage);
        }
        else if (action == AppResources.Remove)
        {
            bool delete = await Microsoft.Maui.Controls.Application.Current.MainPage.DisplayAlert(
                AppResources.Survey, 
                AppResources.AreYouSure, 
                AppResources.Yes, 
                AppResources.No);
            if (delete)
            {
                // The entry is removed from the in-memory list before the worksheet is saved, so
                // the saved worksheet no longer contains it. The matching survey row is then
                // deleted and the list rebuilt.
                WorksheetViewModel.Transits.Remove(transitViewModel);
                WorksheetHelper.SaveWorksheet(WorksheetViewModel);
                SurveyRepository.Delete(surveyLine);
                OnAppearing();
            }
        }
        else if (action == "Bekijken")
        {
            // The entry is converted to the definition shape that TransitPage displays. It is
            // pushed modally on the application's main page rather than on this page's navigation
            // stack.
            TransitDefViewModel transitViewModelDef = new TransitDefViewModel
            {
                Transit = MapperInstance.Instance.Mapper.Map<TransitDef>(transitViewModel.Transit),
                UnitsDef = MapperInstance.Instance.Mapper.Map<List<UnitDef>>(transitViewModel.UnitsInputs),
                Pictures = transitViewModel.Pictures
            };
            Microsoft.Maui.Controls.Application.Current.MainPage.Navigation.PushModalAsync(new TransitPage { Transit = transitViewModelDef } );

        }

    }

    private async void copyButton_Pressed(object sender, EventArgs e)
    {
        string action = await Microsoft.Maui.Controls.Application.Current.MainPage.DisplayActionSheet(
            "Hoe wil je kopieren?",
            AppResources.Cancel,
            null,
            AppResources.ScanCode,
            AppResources.EnterCode,
            AppResources.EnterTransitNumber,
            AppResources.LastResultOfCode,
            AppResources.Search, AppResources.EnterOnMap, "Kopieren van laatst ingevoerde");

        // Cancel, or a dismissal, matches none of the branches, so nothing happens. Every branch
        // passes Copy, and each lookup that succeeds ends in showTransitDev or showTransitInput.
        MainThread.BeginInvokeOnMainThread(new Action(() =>
        {
            if (action == AppResources.ScanCode)
            {
                searchByQRCode(SearchModeFor.Copy);
            }
            else if (action == AppResources.EnterCode)
            {
                searchByManualCode(SearchModeFor.Copy);
            }
            else if (action == AppResources.EnterTransitNumber)
            {
                searchByReference(SearchModeFor.Copy);
            }
            else if (action == AppResources.LastResultOfCode)
            {
                searchByManualCodeLastPart(SearchModeFor.Copy);
            }
            else if (action == AppResources.Search)
            {
                searchForTransit(true, SearchModeFor.Copy);
            }
            else if (action == AppResources.EnterOnMap)
            {
                searchOnPlan(SearchModeFor.Copy);
            }
            else if (action == "Kopieren van laatst ingevoerde")
            {
                if (WorksheetViewModel.Transits != null && WorksheetViewModel.Transits.Any())
                {
                    // The last item in list order is copied. That is the most recently added one
                    // only as long as entries are appended.
                    TransitInputViewModel transitInput = WorksheetViewModel.Transits.Last();
                    showTransitInput(transitInput.Transit);
                }
                else
                {
                    Microsoft.Maui.Controls.Application.Current.MainPage.DisplayAlert(AppResources.Survey, AppResources.NoTransits, AppResources.Ok);
                }
            }

        }));
    }

    /// <summary>
    /// Turns a found transit definition into a new entry and opens the wizard for it. The copy gets
    /// a fresh generated code and transit type 1, so it never reuses the source code. Unlike
    /// newButton_Clicked, it does not check wizardPage first.
    /// </summary>
    private void showTransitDev(TransitDef transitDev)
    {
        TransitInputViewModel transitInput = CopyTransitHelper.CopyToNewTransitInputViewModel(transitDev, WorksheetViewModel, false);
        string initials = "UNSET";
        if (App.CurrentAuthenticationResult != null && !string.IsNullOrWhiteSpace(App.CurrentAuthenticationResult.Name))
        {
            initials = App.CurrentAuthenticationResult.Name.Trim().ToUpper().Replace(" ", "").Replace(".", "");
            if (initials.Length > 3)
            {
                initials = initials.Substring(0, 3);
            }
        }
        transitInput.Transit.Code = "OP" + initials + DateTime.Now.ToString("yyMMddHHmmss");
        transitInput.Transit.Transit_Type = 1;
        wizardPage = new NewSurveyWizardPage();
        wizardPage.WorksheetViewModel = WorksheetViewModel;
        wizardPage.TransitInputViewModel = transitInput;
        if (wizardPage.WorksheetViewModel.Transits == null)
        {
            wizardPage.WorksheetViewModel.Transits = new List<TransitInputViewModel>();
        }
        wizardPage.Disappearing += (e, k) =>
        {
            this.wizardPage = null;
            this.OnAppearing();
        };
        Navigation.PushAsync(wizardPage);
    }

    /// <summary>
    /// Does the same as showTransitDev, but for an entry already typed in: the copy helper's
    /// overload for TransitInput is used, and the source entry is left unchanged.
    /// </summary>
    private void showTransitInput(TransitInput transitInput)
    {
        TransitInputViewModel transitInputToCopy = CopyTransitHelper.CopyToNewTransitInputViewModel(transitInput, WorksheetViewModel);
        string initials = "UNSET";
        if (App.CurrentAuthenticationResult != null && !string.IsNullOrWhiteSpace(App.CurrentAuthenticationResult.Name))
        {
            initials = App.CurrentAuthenticationResult.Name.Trim().ToUpper().Replace(" ", "").Replace(".", "");
            if (initials.Length > 3)
            {
                initials = initials.Substring(0, 3);
            }
        }
        transitInputToCopy.Transit.Code = "OP" + initials + DateTime.Now.ToString("yyMMddHHmmss");
        transitInputToCopy.Transit.Transit_Type = 1;
        wizardPage = new NewSurveyWizardPage();
        wizardPage.WorksheetViewModel = WorksheetViewModel;
        wizardPage.TransitInputViewModel = transitInputToCopy;
        if (wizardPage.WorksheetViewModel.Transits == null)
        {
            wizardPage.WorksheetViewModel.Transits = new List<TransitInputViewModel>();
        }
        wizardPage.Disappearing += (e, k) =>
        {
            this.wizardPage = null;
            this.OnAppearing();
        };
        Navigation.PushAsync(wizardPage);
    }

    /// <summary>
    /// The searchMode argument is not read here; a found code always leads to showTransitDev.
    /// </summary>
    private async void searchByQRCode(SearchModeFor searchMode = SearchModeFor.Normal)
    {
       
        if (scanPage == null)
        {
            scanPage = new ZXingScannerPage();
            // The scanner can report the same code several times. This flag is captured per
            // scanner page, so only the first result closes the page and runs the lookup. The
            // check runs inside Dispatch, on the UI thread, so it is tested and set on a single
            // thread.
            bool scanHandled = false;
            scanPage.OnScanResult += (sender, result) =>
            {
                Dispatcher.Dispatch(() =>
                {
                    if (scanHandled)
                    {
                        return;
                    }
                    scanHandled = true;

                    Navigation.PopModalAsync();
                    // QRHelper.Strip turns the scanned text into the code to look up. The lookup
                    // is limited to this worksheet's location, so a code from another location
                    // reports not found.
                    TransitDef transitDef = TransitRepository.FindDefByCodeAndLocation(QRHelper.Strip(result.Text), WorksheetViewModel.LocationCode);
                    if (transitDef != null)
                    {
                        showTransitDev(transitDef);
                    }
                    else
                    {
                        Microsoft.Maui.Controls.Application.Current.MainPage.DisplayAlert(AppResources.Transit, AppResources.TransitNotFound, AppResources.Ok);
                    }
                });
            };
            scanPage.Disappearing += (sender, e) =>
            {
                this.scanPage = null;
            };
            // The scanner is wrapped in a NavigationPage and shown modally; the PopModalAsync
            // above closes that modal.
            await Navigation.PushModalAsync(new NavigationPage(scanPage));
        }
    }

    private async void searchByManualCode(SearchModeFor searchMode = SearchModeFor.Normal)
    {
        // DisplayPromptAsync returns null when cancelled, and the whitespace check below treats
        // that the same as an empty entry.
        string input = await DisplayPromptAsync(AppResources.EnterCode, AppResources.EnterCode);
        if (!string.IsNullOrWhiteSpace(input))
        {
            string code = input;
            TransitDef transitDef = TransitRepository.FindDefByCodeAndLocation(code, WorksheetViewModel.LocationCode);
            if (transitDef != null)
            {
                Device.BeginInvokeOnMainThread(new Action(() =>
                {
                    showTransitDev(transitDef);
                }));
            }
            else
            {
                await Microsoft.Maui.Controls.Application.Current.MainPage.DisplayAlert(AppResources.Transit, AppResources.TransitNotFound, AppResources.Ok);
            }
        }
    }

    /// <summary>
    /// Differs from searchByManualCode only in the repository call, which matches on the last part
    /// of a code instead of the whole code.
    /// </summary>
    private async void searchByManualCodeLastPart(SearchModeFor searchMode = SearchModeFor.Normal)
    {
        string input = await DisplayPromptAsync(AppResources.EnterCode, AppResources.EnterCode);
        if (!string.IsNullOrWhiteSpace(input))
        {
            string code = input;
            TransitDef transitDef = TransitRepository.FindDefByCodeLastPartAndLocation(code, WorksheetViewModel.LocationCode);
            if (transitDef != null)
            {
                Device.BeginInvokeOnMainThread(new Action(() =>
                {
                    showTransitDev(transitDef);
                }));
            }
            else
            {
                await Microsoft.Maui.Controls.Application.Current.MainPage.DisplayAlert(AppResources.Transit, AppResources.TransitNotFound, AppResources.Ok);
            }
        }
    }

    /// <summary>
    /// Transit definitions are searched first; only when none matches are entries already surveyed
    /// at this location searched by reference. The found flag records either hit, so the not-found
    /// alert appears only when both lookups fail.
    /// </summary>
    private async void searchByReference(SearchModeFor searchMode = SearchModeFor.Normal)
    {
        string input = await DisplayPromptAsync(AppResources.EnterTransitNumber, AppResources.EnterTransitNumber);
        if (!string.IsNullOrWhiteSpace(input))
        {
            bool found = false;
            string reference = input;
            TransitDef transitDef = TransitRepository.FindDefByReferenceAndLocation(reference, WorksheetViewModel.LocationCode);
            if (transitDef != null)
            {
                found = true;
                Device.BeginInvokeOnMainThread(new Action(() =>
                {
                    showTransitDev(transitDef);
                }));
            }
            else
            {
                SurveyLine surveyLine = SurveyRepository.FindInputByReferenceAndLocation(reference, WorksheetViewModel.LocationCode);
                if (surveyLine != null)
                {
                    found = true;
                    Device.BeginInvokeOnMainThread(new Action(() =>
                    {
                        // The survey row is mapped back to a TransitInput so that showTransitInput
                        // can copy it under a new code.
                        showTransitInput(MapperInstance.Instance.Mapper.Map<TransitInput>(surveyLine));
                    }));
                }
            }
            if (!found)
            {
                await Microsoft.Maui.Controls.Application.Current.MainPage.DisplayAlert(AppResources.Transit, AppResources.TransitNotFound, AppResources.Ok);
            }
        }
    }

    /// <summary>
    /// allTransits true lists every transit; false lists only those not yet on this worksheet. The
    /// copy menu always passes true.
    /// </summary>
    private void searchForTransit(bool allTransits, SearchModeFor searchMode = SearchModeFor.Normal)
    {
        if (searchPage == null)
        {
            searchPage = new SearchOpenTransitsPage();
            searchPage.Worksheet = WorksheetViewModel;
            searchPage.TransitsToShow = allTransits ? TransitsToShowEnum.AllTransits : TransitsToShowEnum.TransitsNotInWorksheet;
            searchPage.Disappearing += (e, k) =>
            {
                // The selection is read when the modal closes. The field is cleared in both
                // branches, so the next search opens a fresh page.
                if (searchPage.SelectedTransitDef != null)
                {
                    showTransitDev(searchPage.SelectedTransitDef);
                    this.searchPage = null;
                }
                else
                {
                    this.searchPage = null;
                }
            };
            Navigation.PushModalAsync(searchPage);
        }
    }

    /// <summary>
    /// There is no guard field here, so each call creates and pushes a new marker page.
    /// </summary>
    private void searchOnPlan(SearchModeFor searchMode = SearchModeFor.Normal)
    {
        MarkerFinderPage markerFindPage = new MarkerFinderPage();

        markerFindPage.ServiceLocationNumber = WorksheetViewModel.LocationCode;
        markerFindPage.MarkerSelected += async (sender, e) =>
        {
            // The marker page is closed without animation before the lookup. As in
            // searchByReference, the code is looked up first among transit definitions and then
            // among entered survey lines, and the alert appears only if neither has it.
            await markerFindPage.Navigation.PopModalAsync(false);
            TransitDef transitDef = TransitRepository.FindDefByCodeAndLocation(e.TransitCode, WorksheetViewModel.LocationCode);
            if (transitDef != null)
            {
                showTransitDev(transitDef);
            }
            else
            {
                SurveyLine surveyLine = SurveyRepository.FindInputByCodeAndLocation(e.TransitCode, WorksheetViewModel.LocationCode);
                if (surveyLine != null)
                {
                    Device.BeginInvokeOnMainThread(new Action(() =>
                    {
                        showTransitInput(MapperInstance.Instance.Mapper.Map<TransitInput>(surveyLine));
                    }));
                }
                else
                {
                    await Microsoft.Maui.Controls.Application.Current.MainPage.DisplayAlert(AppResources.Transit, AppResources.TransitNotFound, AppResources.Ok);
                }
            }
        };
        Navigation.PushModalAsync(markerFindPage);
    }

}
