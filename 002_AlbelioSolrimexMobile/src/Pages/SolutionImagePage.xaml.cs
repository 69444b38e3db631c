/*
 * Shows a solution image in a zoomable layout on a modal page. When the page appears, a background
 * task makes sure the image is in the local cache and downloads it if it is missing. It then
 * switches to the main thread to set the image and size the layout to the main page's width,
 * keeping the aspect ratio. Solution must be set before the page appears.
 */
using Albelio.Solrimex.Mobile.Services;
using Albelio.Solrimex.Mobile.Zoom;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Storage;

namespace Albelio.Solrimex.Mobile.Pages;

using Albelio.Solrimex.Mobile.Interfaces;
using Albelio.Solrimex.Mobile.Models;
using System;
using System.Threading.Tasks;

public partial class SolutionImagePage : ContentPage
{
    public SolutionImagePage()
    {
        // OnAppearing later casts BindingContext back to TransformViewModel to store the computed
        // view size.
        BindingContext = new TransformViewModel();
        InitializeComponent();
    }

    private void Handle_Clicked(object? sender, EventArgs e)
    {
        this.Navigation.PopModalAsync(true);
    }

    protected override void OnAppearing()
    {
        // A null or empty image name skips loading entirely.
        if (!string.IsNullOrEmpty(Solution.image_name))
        {
            Task.Run(async () =>
            {
                string cacheDir = FileSystem.AppDataDirectory + "/AlbelioCache/solutions";
                string solutionFilePath = System.IO.Path.Combine(cacheDir, Solution.image_name!);

                // Downloads only when the file is not already cached.
                if (!System.IO.File.Exists(solutionFilePath))
                {
                    await DownloadService.GetNavFile("/Solutions/"+ Solution.image_name, FileSystem.AppDataDirectory + "/AlbelioCache/solutions");
                }

                // The layout and image controls are updated on the main thread because this code
                // runs on a thread-pool task.
                MainThread.BeginInvokeOnMainThread(() => {
                    zoomImage.Source = ImageSource.FromFile(solutionFilePath);
                    var imageSizeData = DependencyService.Get<IImageSizeCalculator>().GetRealImageSize(solutionFilePath);
                    var bindSource = (TransformViewModel)BindingContext;

                    // For example, a 2000x1500 image on a 400-wide page gives a scale of 5, so the
                    // view becomes 400x300.
                    var scale = imageSizeData.Width / Application.Current!.MainPage!.Width;
                    bindSource.ViewWidth = imageSizeData.Width / scale;
                    bindSource.ViewHeight = imageSizeData.Height / scale;
                    absLayout.WidthRequest = bindSource.ViewWidth;
                    absLayout.HeightRequest = bindSource.ViewHeight;
                }
                );
            });
        }
    }

    public Solution Solution { get; set; } = default!;
}
