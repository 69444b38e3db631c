/*
 * Shows a cached plan image scaled to the main page width and lets a long press mark a transit's
 * position on it with a small dot. The three public properties must be set before the page
 * appears. OnAppearing loads the image and sets imageSize, which the long-press handler needs
 * before it records anything. Coordinates are stored in image pixels multiplied by the
 * calculator's scale, and are converted back for display.
 */
using Albelio.Solrimex.Mobile.Interfaces;
using Albelio.Solrimex.Mobile.Models;
using Albelio.Solrimex.Mobile.ViewModels;

namespace Albelio.Solrimex.Mobile.Pages;

public partial class TransitLocationDrawingPage : ContentPage
{
    public WorksheetViewModel WorksheetViewModel { get; set; }
    public Document Document { get; set; }
    public TransitInputViewModel TransitInputViewModel { get; set; }
    ImageSizeResult imageSize;

    public TransitLocationDrawingPage()
    {
        BindingContext = new Zoom.TransformViewModel();
        InitializeComponent();
    }

    protected override void OnAppearing()
    {
        if(Document != null)
            Task.Run(async () =>
            {
                await Task.Delay(250);
                var cacheFolder = FileSystem.AppDataDirectory + "/AlbelioCache/" + WorksheetViewModel.Service_Order_No;

                MainThread.BeginInvokeOnMainThread(() =>
                {
                    zoomImage.Source = System.IO.Path.Combine(cacheFolder, Document.File);
                    imageSize = DependencyService.Get<IImageSizeCalculator>().GetRealImageSize(System.IO.Path.Combine(cacheFolder, Document.File));
                    // Maps image pixels to screen units: a 2000-wide image on a 400-wide page
                    // gives 5, so the view becomes 400 wide.
                    double adjustFactor = imageSize.Width / Application.Current.MainPage.Width;

                    var vm = (Zoom.TransformViewModel)BindingContext;

                    vm.ViewWidth = imageSize.Width / adjustFactor;
                    vm.ViewHeight = imageSize.Height / adjustFactor;

                    absLayout.WidthRequest = vm.ViewWidth;
                    absLayout.HeightRequest = vm.ViewHeight;

                    // Only a positive x_plan counts as an existing mark; subtracting 3 centres the
                    // 6x6 dot on the point.
                    if(this.TransitInputViewModel.Transit.x_plan > 0)
                    {
                        dotFrame.IsVisible = true;
                        AbsoluteLayout.SetLayoutBounds(dotFrame, new Rect(this.TransitInputViewModel.Transit.x_plan / imageSize.Scale / adjustFactor - 3, this.TransitInputViewModel.Transit.y_plan / imageSize.Scale / adjustFactor - 3, 6, 6));
                    }

                });
            });
    }

    private void Handle_LongPressed(object sender, MR.Gestures.LongPressEventArgs e)
    {
        // Presses made before the image has loaded are ignored.
        if (imageSize != null)
        {
            double adjustFactor = imageSize.Width / Application.Current.MainPage.Width;

            // Inverse of the display mapping: a press at 100 with factor 5 and scale 1 stores 500,
            // truncated to an int.
            var x = e.Center.X * adjustFactor * imageSize.Scale;
            var y = e.Center.Y * adjustFactor * imageSize.Scale;

            TransitInputViewModel.Transit.x_plan = (int)x;
            TransitInputViewModel.Transit.y_plan = (int)y;

            dotFrame.IsVisible = true;
            AbsoluteLayout.SetLayoutBounds(dotFrame, new Rect(e.Center.X - 3, e.Center.Y - 3, 6, 6));
        }
    }

    private void Handle_Clicked(object sender, EventArgs e)
    {          
        Navigation.PopModalAsync();
    }
}
