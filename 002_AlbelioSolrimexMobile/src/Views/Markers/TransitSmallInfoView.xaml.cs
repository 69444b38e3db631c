/*
 * Shows a compact summary of one transit: its code, its reference and the newest stored picture
 * for it. OnAppearing fills the text fields at once, then finds and loads the picture on a
 * background task. The picture is kept in a per-location folder under app data and downloaded only
 * when it is not already there. The image control is updated on the main thread.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Albelio.Solrimex.Mobile.Models;
using Albelio.Solrimex.Mobile.Controls;
using Albelio.Solrimex.Mobile.Repositories;
using Albelio.Solrimex.Mobile.Services;
using Albelio.Solrimex.Mobile.ViewModels;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Storage;

namespace Albelio.Solrimex.Mobile.Views.Markers;

public partial class TransitSmallInfoView : ContentView, IAlbelioPaginationPage
{
    public TransitSmallInfoView()
    {
        InitializeComponent();
    }
    public event EventHandler? toNextPage;

    public WorksheetViewModel WorksheetViewModel { get; set; }
    /// <summary>
    /// Must be set before OnAppearing, which reads its Transit without a null check.
    /// </summary>
    public TransitInputViewModel TransitInputViewModel { get; set; }

    /// <summary>
    /// Both checks return true, so this page never blocks paging.
    /// </summary>
    public bool IsValidForNextPage()
    {
        return true;
    }
    public bool IsValidForPrefPage()
    {
        return true;
    }
    public void OnAppearing()
    {
        transitCodeKeyValue.ItemText = TransitInputViewModel.Transit.Code;
        refKeyValueView.ItemText = TransitInputViewModel.Transit.Reference ?? "";

        // File and network work runs off the UI thread.
        Task.Run(async () =>
        {
            var pictures = TransitPictureRepository.FindDefByTransit(TransitInputViewModel.Transit.Code);
            // Ascending sort by Creation_Date, then last, gives the newest picture; with no
            // pictures this is null and no image is set.
            var lastPicture = pictures.OrderBy(x => x.Creation_Date).LastOrDefault();
            if (lastPicture != null)
            {

                var cacheFolder = FileSystem.AppDataDirectory + "/AlbelioCache/ServiceLocaties/" +
                                  TransitInputViewModel.Transit.Location_code + "/Sparingen/";
                if (!Directory.Exists(cacheFolder))
                {
                    Directory.CreateDirectory(cacheFolder);
                }
                // A file already in the cache is reused, not downloaded again.
                if(!File.Exists(Path.Combine(cacheFolder, lastPicture.File)))
                {
                    await DownloadService.GetNavFile(
                        "/ServiceLocaties/" + lastPicture.ServiceLocationNoFixed + "/Sparingen/" + lastPicture.File,
                        cacheFolder,
                        false);                    
                }


                MainThread.BeginInvokeOnMainThread(() =>
                {
                    // cacheFolder ends with "/", so appending the file name gives a full path.
                    pictureImage.Source = cacheFolder + lastPicture.File;
                });
            }

        });
    }
}
