/*
 * Lists the open survey worksheets and lets the user open, send or remove each one, and starts new
 * surveys. OnAppearing reads the worksheets on a background thread and rebuilds the stack layout
 * on the main thread. Each item gets open, sync and double-tap remove actions. A new worksheet is
 * built from a chosen service location and the WizardDate price book, saved, and pushed in a
 * SurveyWorksheetPage. Sending maps the view model to an API payload, uploads its pictures, posts
 * it, and on confirmed success removes the local worksheet and reloads the list.
 */
using Albelio.Solrimex.Api;
using Albelio.Solrimex.Mobile.Api;
using Albelio.Solrimex.Mobile.Helpers;
using Albelio.Solrimex.Mobile.Models;
using Albelio.Solrimex.Mobile.Pages.Survey;
using Albelio.Solrimex.Mobile.Repositories;
using Albelio.Solrimex.Mobile.Services;
using Albelio.Solrimex.Mobile.ViewModels;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace Albelio.Solrimex.Mobile.Views.Survey;

public partial class SurveyDashboardView : ContentView, Controls.IAlbelioTabPage
{
    /// <summary>
    /// Holds the worksheet page that is currently pushed. It is set before each push and cleared by
    /// that page's Disappearing handler, so newButton_Clicked ignores clicks while it is non-null.
    /// OpenAction replaces it without checking.
    /// </summary>
    SurveyWorksheetPage surveyWorksheetPage;
    public SurveyDashboardView()
    {
        InitializeComponent();
    }

    public void OnAppearing()
    {
        // The repository query runs off the UI thread. The layout may only be changed on the main
        // thread, hence the nested BeginInvokeOnMainThread.
        Task.Run(() =>
        {
            var worksheets = WorksheetRepository.FindOpenSurveyWorksheets();
            MainThread.BeginInvokeOnMainThread(() =>
            {
                // Clearing first lets OnAppearing be called again after a remove or a send without
                // duplicating items.
                stackLayout.Children.Clear();
                foreach (var worksheet in worksheets)
                {
                    SurveyWorksheetItemView svi = new SurveyWorksheetItemView();
                    svi.WorksheetViewModel = SurveyHelper.BuildWorksheetViewModel(worksheet);
                    // Fills the item's view model before pushing the page, and registers the same
                    // field-clearing Disappearing handler used by newButton_Clicked.
                    svi.OpenAction = (e) =>
                    {
                        SurveyHelper.FillViewModel(svi.WorksheetViewModel);
                        surveyWorksheetPage = new SurveyWorksheetPage();
                        surveyWorksheetPage.Disappearing += delegate (object s, EventArgs e)
                        {
                            surveyWorksheetPage = null;
                        };
                        surveyWorksheetPage.WorksheetViewModel = svi.WorksheetViewModel;
                        Navigation.PushAsync(surveyWorksheetPage);
                    };
                    // sendWorksheet is async void, so this returns before the upload and post
                    // finish.
                    svi.SyncAction = (e) =>
                    {
                        SurveyHelper.FillViewModel(svi.WorksheetViewModel);
                        sendWorksheet(svi.WorksheetViewModel);
                    };
                    var doubleTap = new TapGestureRecognizer()
                    {
                        NumberOfTapsRequired = 2,
                    };
                    // Asks for confirmation, then removes this item's worksheet and reruns
                    // OnAppearing to rebuild the whole list. The foreach variable is fresh per
                    // iteration, so each handler removes its own worksheet.
                    doubleTap.Tapped += async delegate (object s, TappedEventArgs e)
                    {
                        bool answer = await Application.Current.MainPage.DisplayAlert(AlbelioTranslations.AppResources.Remove, AlbelioTranslations.AppResources.AreYouSure, AlbelioTranslations.AppResources.Yes, AlbelioTranslations.AppResources.No);
                        if (answer)
                        {
                            WorksheetRepository.Remove(worksheet, true);
                            MainThread.BeginInvokeOnMainThread(() =>
                            {
                                OnAppearing();
                            });
                        }
                    };
                    svi.GestureRecognizers.Add(doubleTap);
                    stackLayout.Children.Add(svi);
                }
            });
        });
    }

    public ApiWizardDate WizardDate { get; set; }
    /// <summary>
    /// Creates a new survey worksheet and opens it. Nothing happens while a worksheet page is
    /// already open. Without a WizardDate there is no price book, so it shows a message instead.
    /// </summary>
    private async void newButton_Clicked(object sender, EventArgs e)
    {
        if (surveyWorksheetPage != null)
            return;

        if (WizardDate == null)
        {
            _ = Application.Current.MainPage.DisplayAlert(AlbelioTranslations.AppResources.Survey, "Er is geen opname wizard beschikbaar", AlbelioTranslations.AppResources.Ok);
            return;
        }

        // Stays empty if the user cancels the location choice, and the check after the branches
        // then returns without creating anything.
        string sl = "";
        // With no locations the user is told to add one. With exactly one it is used without
        // asking. With more, an action sheet lets the user pick one.
        List<string> locationsNos = ServiceLocationRepository.All().Select(x => x.No).ToList();
        
        if (locationsNos.Count == 0)
        {
            _ = Application.Current.MainPage.DisplayAlert(AlbelioTranslations.AppResources.Locations, AlbelioTranslations.AppResources.AddNewLocation,
                AlbelioTranslations.AppResources.Ok);
            return;
        }
        else if (locationsNos.Count == 1)
        {
            sl = locationsNos[0];
        }
        else
        {
            List<ServiceLocation> alllocations = ServiceLocationRepository.All();
            List<string> strLocations = [];
            foreach (var locationid in locationsNos)
            {
                // A number with no matching location, which is possible because the lists come
                // from two separate All() calls, is shown as the bare number.
                var location = alllocations.Find(x => x.No == locationid);
                if (location != null)
                    strLocations.Add(locationid + " - " + location.Description);
                else
                    strLocations.Add(locationid);
            }
            string answer = await Application.Current.MainPage.DisplayActionSheet(AlbelioTranslations.AppResources.AddVia, AlbelioTranslations.AppResources.Cancel, null, strLocations.ToArray());
            if (!string.IsNullOrEmpty(answer) && answer != AlbelioTranslations.AppResources.Cancel)
            {
                // Entries are shown as "No - Description", so the number is taken from the position
                // of the chosen entry. For example, "1001 - Main St" gives "1001".
                int index = strLocations.IndexOf(answer);
                if (index >= 0)
                    answer = locationsNos[index];

                sl = answer;
            }
        }

        if (String.IsNullOrWhiteSpace(sl))
        {
            return;
        }

        // The new worksheet uses fixed "SURVEY" order numbers, starts Ongoing and NotSynced, and
        // takes its price book code and date from WizardDate. The GUID in "N" format is 32 hex
        // digits without hyphens. Its description comes from the chosen location.
        var worksheetViewModel = new WorksheetViewModel
        {
            WorksheetType = WorkSheetVMType.Survey,
            Worksheet = new Albelio.Solrimex.Mobile.Models.FSWorksheet
            {
                Work_Order_No = "SURVEY",
                Service_Order_No = "SURVEY",
                Status = WorkSheetStatus.Ongoing,
                Worksheet_Date = DateTime.Now,
                RecordStatus = LocalRecordStatus.Standard,
                SyncStatus = SyncStatus.NotSynced,
                Price_Book_Code = this.WizardDate.PriceBookCode,
                Price_Book_Index_Date = this.WizardDate.PriceBookDate,
                WorksheetType = WorksheetType.Survey,
                LocalGuid = Guid.NewGuid().ToString("N"),
                LocationCode = sl,
                Description = ServiceLocationRepository.All().Find(x => x.No.Equals(sl)).Description
            },
            LocationCode = sl
        };
        // The worksheet is stored first, then filled, and only then handed to the page.
        SurveyHelper.SaveWorksheet(worksheetViewModel);
        SurveyHelper.FillViewModel(worksheetViewModel);

        surveyWorksheetPage = new SurveyWorksheetPage();
        surveyWorksheetPage.Disappearing += delegate (object sender, EventArgs e)
        {
            surveyWorksheetPage = null;
        };
        surveyWorksheetPage.WorksheetViewModel = worksheetViewModel;

        Navigation.PushAsync(surveyWorksheetPage);
    }

    /// <summary>
    /// Runs only with a connection; otherwise it shows a no-connection alert. The steps are: build
    /// the full payload, upload pictures, post, then on success remove the local copy.
    /// </summary>
    private async void sendWorksheet(WorksheetViewModel worksheetViewModel)
    {
        //Stap 1, verzamel alles in een opname
        var connection = await ApiClient.IsConnectionAvailable();

        if (connection)
        {
            ApiFSWorkSheetFull worksheetFull = new();
            worksheetFull.AppVersion = ServiceSettings.Version;
            worksheetFull.WorkSheet = MapperInstance.Instance.Mapper.Map<ApiFSWorksheet>(worksheetViewModel.Worksheet);

            worksheetFull.HourLines = new List<ApiFSWHourline>();
            worksheetFull.Products = new List<ApiFSWItemLines>();
            worksheetFull.TransitInputs = new List<ApiTransitInputFull>();

            // Counts every transit, although only unsynced ones are added below. For example, 5
            // transits with 2 synced give No_of_Transit_Lines 5 but 3 TransitInputs. The Specified
            // flag marks the count as set.
            worksheetFull.WorkSheet.No_of_Transit_Lines = worksheetViewModel.Transits.Count;
            worksheetFull.WorkSheet.No_of_Transit_LinesSpecified = true;
            //En maak een (net) transitlijst

            foreach (var ftransit in worksheetViewModel.Transits.FindAll(x => x.Transit.SyncStatus != SyncStatus.Synced))
            {
                ApiTransitInputFull transit = new ApiTransitInputFull();
                transit.Transit = MapperInstance.Instance.Mapper.Map<ApiTransitInput>(ftransit.Transit);
                // Trims the code and strips line breaks, so " A1\r\n" becomes "A1".
                transit.Transit.Code = transit.Transit.Code.Trim().Replace("\r\n", "").Replace("\n", "");
                transit.UnitsInputs = MapperInstance.Instance.Mapper.Map<List<ApiUnitInput>>(ftransit.UnitsInputs);
                transit.Pictures = MapperInstance.Instance.Mapper.Map<List<ApiTransitPicture>>(ftransit.Pictures);
                if (ftransit.Marker != null)
                {
                    transit.Marker = MapperInstance.Instance.Mapper.Map<ApiMarker>(ftransit.Marker); ;
                }
                worksheetFull.TransitInputs.Add(transit);
            }

            //Stap 2, upload alle fotos
            foreach (var transit in worksheetFull.TransitInputs)
            {
                foreach (var picture in transit.Pictures)
                {
                    // Pictures are looked up under AlbelioCache in a folder per location. For
                    // LocationCode "1001" and File "p.jpg" this gives
                    // AppDataDirectory/AlbelioCache/1001/p.jpg.
                    string filename = Path.Combine(FileSystem.AppDataDirectory + "/AlbelioCache/" + worksheetViewModel.LocationCode, picture.File);
                    if (File.Exists(filename))
                    {
                        var resultOfUpload = await ApiClient.UploadFile(filename, worksheetViewModel.LocationCode);
                        // A failed upload logs and returns before the worksheet is posted, so the
                        // worksheet stays on the device for a later try. A missing local file is
                        // only logged, and sending continues.
                        if (!resultOfUpload)
                        {
                            ErrorService.Add("SurveyDashboardView, SendButton_Clicked", "Foto kan niet worden geupload. filename: " + picture.File);
                            return;
                        }
                    }
                    else
                    {
                        ErrorService.Add("SurveyDashboardView, SendButton_Clicked", "Foto lokaal niet gevonden. (opname wel doorgezet) filename: " + picture.File);
                    }

                }
            }

            //Stap 3, verzend als het kan
            var result = await SurveyService.Add(worksheetFull);
            // A null result leaves everything as is, without refreshing. Only a Succeeded status
            // removes the local worksheet. Any other non-null result keeps it but still reloads
            // the list.
            if (result != null)
            {
                if (result.WorkSheet.Transmission_Status == Transmission_Status.Succeeded)
                {
                    //Verwijder opname uit telefoon, bevestiging ontvangen!
                    WorksheetRepository.Remove(worksheetViewModel.Worksheet, true);
                    Console.WriteLine("Added survey worksheet with key: " + result.WorkSheet.Key + " " + result.WorkSheet.Transmission_Status.ToString());
                }
                OnAppearing();
            }
        }
        else
        {
            // Reached when IsConnectionAvailable returns false. Nothing has been uploaded at this
            // point.
            await Application.Current.MainPage.DisplayAlert(AlbelioTranslations.AppResources.NoConnection, AlbelioTranslations.AppResources.NoConnection, AlbelioTranslations.AppResources.Ok);
        }
    }
}
