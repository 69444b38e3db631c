/*
 * Shows the locally stored queue of transit codes, lets the user remove a code, reset it for
 * download or start a new inspection from it, and downloads every code waiting to be downloaded.
 * OnAppearing rebuilds the in-memory queue from TransitQueueRepository and binds it. The tap and
 * download handlers both work on that list, so a download finds nothing until OnAppearing has run.
 * Downloads fetch definitions remotely, merge transits, units and pictures into local storage, and
 * send each status change to the row and the repository on the main thread. New inspections use
 * only local definitions, so they need a Downloaded code.
 */
using Albelio.Solrimex.Mobile.Api;
using Albelio.Solrimex.Mobile.Controls;
using Albelio.Solrimex.Mobile.DB;
using Albelio.Solrimex.Mobile.Models;
using Albelio.Solrimex.Mobile.Pages;
using Albelio.Solrimex.Mobile.Repositories;
using Albelio.Solrimex.Mobile.Services;
using Albelio.Solrimex.Mobile.ViewModels;
using ICSharpCode.SharpZipLib.Zip;
namespace Albelio.Solrimex.Mobile.Views.Inspections;

public partial class QueueTabView : ContentView, IAlbelioTabPage
{
    /// <summary>
    /// Rebuilt by every OnAppearing; the download loop changes statuses in place on these same
    /// objects rather than reloading.
    /// </summary>
    List<TransitQueueViewModel> queue;
    /// <summary>
    /// Holds the pushed inspection page until its Disappearing handler clears it.
    /// </summary>
    private NewInspectionPage newInspectionPage;

    public QueueTabView()
    {
        InitializeComponent();
    }

    public void OnAppearing()
    {
        // Each call replaces the list with new view models read from the repository, so stored
        // state wins over anything held in memory.
        queue = TransitQueueRepository.All().Select(x => new TransitQueueViewModel
        {
            QueueStatus = x.QueueStatus,
            TransitCode = x.TransitCode,
        }
        ).ToList();

        transitsListView.ItemsSource = queue;
    }

    async void Handle_ItemTapped(object sender, ItemTappedEventArgs e)
    {
        var selectedItem = (TransitQueueViewModel)e.Item;
        // The title puts the tapped code in place of {TransitNumber}; the returned button text is
        // compared below with the same resource strings.
        string action = await Application.Current.MainPage.DisplayActionSheet(
            AlbelioTranslations.AppResources.ActionsForTransit.Replace("{TransitNumber}",selectedItem.TransitCode),
            AlbelioTranslations.AppResources.Cancel,
            AlbelioTranslations.AppResources.Remove,
            AlbelioTranslations.AppResources.ResetForDownload,
            AlbelioTranslations.AppResources.AddNewInspection);
        // A dismissed sheet returns null, and nothing happens.
        if(action != null)
        {
            if(action== AlbelioTranslations.AppResources.Remove)
            {
                TransitQueueRepository.Remove(selectedItem.TransitCode);
                // Reloads so the removed code leaves the list.
                OnAppearing();
            }
            if (action == AlbelioTranslations.AppResources.ResetForDownload)
            {
                selectedItem.QueueStatus= QueueStatus.ToDownload;
                TransitQueueRepository.UpdateState(selectedItem.TransitCode, selectedItem.QueueStatus);
                OnAppearing();
            }
            if (action == AlbelioTranslations.AppResources.AddNewInspection)
            { 
                // Only Downloaded codes have local definitions; for any other status this choice
                // does nothing. Zero definitions also do nothing, one opens directly, and two or
                // more ask for a location.
                if(selectedItem.QueueStatus == QueueStatus.Downloaded)
                {
                    var transitDefinitions = TransitRepository.FindDefByCode(selectedItem.TransitCode);
                    if (transitDefinitions.Count > 0)
                    {
                        if(transitDefinitions.Count == 1)
                        {
                            createNewInspection(transitDefinitions[0]);
                            return;
                        }
                        chooseLocation(transitDefinitions);
                    }
                }
            }
        }
    }

    async void chooseLocation(List<TransitDef> transits)
    {
        // Location codes are made distinct, so two definitions at one location give one button.
        string action = await Application.Current.MainPage.DisplayActionSheet(AlbelioTranslations.AppResources.AddVia,
            AlbelioTranslations.AppResources.Cancel,
            null,
            transits.Select(x => x.Location_code).Distinct().ToArray()
            );

        if(!String.IsNullOrEmpty(action) && action != AlbelioTranslations.AppResources.Cancel)
        {
            // Matches by substring and takes the first hit in list order, so choosing "A1" would
            // also match a location "A12" if that one comes first.
            var transitDef = transits.FindAll(x => x.Location_code.Contains(action)).FirstOrDefault();
            createNewInspection(transitDef);
        }
    }
    async void createNewInspection(TransitDef transitDef)
    {
        newInspectionPage = new NewInspectionPage();
        newInspectionPage.TransitDefViewModel = new TransitDefViewModel()
        {
            Transit = transitDef,
        };
        // Units and pictures are loaded by the chosen definition's Code.
        newInspectionPage.TransitDefViewModel.UnitsDef = UnitRepository.FindDefByTransit(transitDef.Code);
        newInspectionPage.TransitDefViewModel.Pictures = TransitPictureRepository.FindDefByTransit(transitDef.Code);
        newInspectionPage.InspectionLine = new InspectionLine();
        newInspectionPage.Disappearing += (e, k) => { 
            newInspectionPage = null; 
        };
        await Navigation.PushAsync(newInspectionPage, true);
    }

    async void Handle_Pressed(object sender, EventArgs e)
    {
        if (queue != null && queue.Count > 0)
        {
            // Connectivity is checked once before the loop; without it an alert is shown and no
            // status changes.
            var connectionAvailable = await ApiClient.IsConnectionAvailable();
            if (connectionAvailable)
            {
                foreach (var transitInQueue in queue)
                {
                    if (transitInQueue.QueueStatus == QueueStatus.ToDownload)
                    {
                        // Codes are handled one at a time in list order, and Downloading is shown
                        // and stored before the remote call.
                        transitInQueue.QueueStatus = QueueStatus.Downloading;
                        updateState(transitInQueue);

                        var transits = await TransitService.FindDefByCode(transitInQueue.TransitCode);
                        // A null or empty result marks the code NotFound and skips all merging.
                        if (transits == null || transits.Count == 0)
                        {
                            transitInQueue.QueueStatus = QueueStatus.NotFound;
                            updateState(transitInQueue);
                            continue;
                        }

                        // Merged on "Key", as a remote lookup of a scanned code is, so each download
                        // adds its definitions and child rows for every location next to those
                        // already stored.
                        DBModelMerger<TransitDef>.Merge(MapperInstance.Instance.Mapper.Map<List<TransitDef>>(transits.Select(x => x.Transit)), "Key");
                        // Unit and picture rows are merged for each returned transit after all
                        // transit definitions are merged.
                        foreach(var transit in transits)
                        {
                            DBModelMerger<UnitDef>.Merge(MapperInstance.Instance.Mapper.Map<List<UnitDef>>(transit.UnitsDefs), "Key");
                            DBModelMerger<TransitPicture>.Merge(MapperInstance.Instance.Mapper.Map<List<TransitPicture>>(transit.Pictures), "Key");
                        }                        
                        // Downloaded is set only after every merge for this code has run.
                        transitInQueue.QueueStatus = QueueStatus.Downloaded;
                        updateState(transitInQueue);
                    }
                }
            }
            else
            {
                await Application.Current.MainPage.DisplayAlert(AlbelioTranslations.AppResources.NoConnection, AlbelioTranslations.AppResources.NoConnection,AlbelioTranslations.AppResources.Ok);
            }
        }
    }
    void updateState(TransitQueueViewModel transitInQueue)
    {
        // Both the row refresh and the repository write are posted to the main thread; the loop
        // goes on without waiting for them.
        MainThread.BeginInvokeOnMainThread(() =>
        {
            transitInQueue.UpdateState();
            TransitQueueRepository.UpdateState(transitInQueue.TransitCode, transitInQueue.QueueStatus);
        });
    }

}
