/*
 * Shows one transit photo and opens it full-size when tapped. LoadImage runs in the background: it
 * reuses a cached file under the app data folder named by StorageFolder, or downloads it first,
 * then sets the image, the stored path and a timestamp caption on the main thread. StorageFolder
 * should be set before LoadImage is called. The tap handler opens a modal LargePhotoPage on that
 * stored path, and only one page is open at a time.
 */
using System;
using System.Runtime.CompilerServices;
using Albelio.Solrimex.Mobile.Common;
using Albelio.Solrimex.Mobile.Models;
using Albelio.Solrimex.Mobile.Pages;
using Albelio.Solrimex.Mobile.Services;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Storage;

namespace Albelio.Solrimex.Mobile.Views.Transits;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class PhotoElementView : ContentView
{
    private LargePhotoPage photoPage;

    public string StorageFolder { get; set; }

    private string imageFilePath { get; set; }

    public PhotoElementView()
    {
        InitializeComponent();
    }

    public void LoadImage(TransitPicture picture)
    {
        // The task is fire-and-forget, so the caller returns at once. Any exception is caught and
        // ignored, which leaves the view unchanged.
        _ = Task.Run(async () =>
        {
            try
            {
                // For example, with StorageFolder "A" this gives AppDataDirectory +
                // "/AlbelioCache/A". A null StorageFolder adds nothing, giving
                // ".../AlbelioCache/".
                var appData = FileSystem.AppDataDirectory + "/AlbelioCache/" + StorageFolder;
                if (!Directory.Exists(appData))
                {
                    Directory.CreateDirectory(appData);
                }
                var filePath = Path.Combine(appData, picture.File);
                // A file that is already cached is reused. Otherwise the download targets appData,
                // and the code then expects the file to be at filePath.
                if (!File.Exists(filePath))
                {
                    await DownloadService.GetNavFile($"/ServiceLocaties/{picture.ServiceLocationNoFixed}/Sparingen/{picture.File}", appData, false);
                }
                // Controls may only be changed on the UI thread.
                MainThread.BeginInvokeOnMainThread(() =>
                {
                    imageFilePath = filePath;
                    transitImageView.Source = filePath;
                    transitTitle.Text = picture.Creation_Date.ToString("dd-MM-yyyy HH:mm");
                });
            } catch(Exception)
            {
            }
        });
    }

    private async void TapGestureRecognizer_Tapped(object sender, EventArgs e)
    {
        // This guard stops a quick second tap from pushing another page while one is still shown.
        if (photoPage == null)
        {
            photoPage = new LargePhotoPage();
            photoPage.Disappearing += (sender2, e2) =>
            {
                // Clearing the field when the page closes lets a later tap open it again.
                photoPage = null;
            };
            // If the tap comes before LoadImage has finished, imageFilePath is still null.
            photoPage.PhotoPath = imageFilePath;
            await Navigation.PushModalAsync(photoPage);
        }
    }
}
