/*
 * Shows a plan image with one marker drawn on it, zoomed to the marker's spot, as a page in a
 * paged or tabbed flow. The marker comes from the bound Transit view model. On the first
 * OnAppearing, and only when the marker's X and Y are both above 0, the plan is read by the
 * marker's Plan_Id and loadSelectedPlan is queued on the main thread. That method loads the cached
 * image, fits it to the screen width, moves the zoom container to the marker and calls addMarker
 * to draw a colored square there. Marker positions are in plan units and are converted to image
 * pixels by the ratio of image size to plan size.
 */
using Microsoft.Maui.Layouts;
using Albelio.Solrimex.Mobile.Controls;
using Albelio.Solrimex.Mobile.Helpers;
using Albelio.Solrimex.Mobile.Interfaces;
using Albelio.Solrimex.Mobile.Models;
using Albelio.Solrimex.Mobile.Repositories;
using Albelio.Solrimex.Mobile.ViewModels;
using Microsoft.Maui.Controls;

namespace Albelio.Solrimex.Mobile.Views.LocationComponents;

public partial class MarkerOnPlanView : ContentView, IAlbelioPaginationPage, IAlbelioTabPage
{
    /// <summary>
    /// The default TransitDefViewModel is created once, together with the static property, so views
    /// that never set Transit share that instance.
    /// </summary>
    public static readonly BindableProperty TransitProperty = BindableProperty.Create(nameof(Transit),
                                typeof(TransitDefViewModel),
                                typeof(MarkerOnPlanView),
                                new TransitDefViewModel(),
                                BindingMode.OneWay);

    /// <summary>
    /// Both checks return true, so this page never blocks moving forward or back.
    /// </summary>
    public bool IsValidForNextPage()
    {
        return true;
    }

    public bool IsValidForPrefPage()
    {
        return true;
    }

    public TransitDefViewModel Transit
    {
        get { return (TransitDefViewModel)GetValue(TransitProperty); }
        set { SetValue(TransitProperty, value); }
    }

    public MarkerOnPlanView()
    {
        InitializeComponent();
    }

    private Plan selectedPlan;

    /// <summary>
    /// Set on the first OnAppearing, so the plan loads once per view instance even if the page
    /// appears again.
    /// </summary>
    private bool isAppeared = false;

    public event EventHandler toNextPage;

    public void OnAppearing()
    {
        if (isAppeared)
        {
            return;
        }
        isAppeared = true;

        if (Transit.Marker != null && Transit.Marker.XPosition > 0 && Transit.Marker.YPosition > 0)
        {
            // laad plan
            selectedPlan = LocationComponentRepository.FindPlanById(Transit.Marker.Plan_Id);

            // Nothing is shown when no plan has that Id.
            if (selectedPlan != null)
            {

                // The work goes straight back to the main thread, so loadSelectedPlan runs later
                // in a queued call rather than inside OnAppearing.
                Task.Run(async () =>
                {
                    MainThread.BeginInvokeOnMainThread(() =>
                    {
                        loadSelectedPlan();
                    });
                });
            }
        }
    }

    private void loadSelectedPlan()
    {
        var marker = Transit.Marker;
        // The image is read from the local cache folder for the plan's service location number; if
        // the file is missing, an alert is shown instead.
        string path = FileSystem.AppDataDirectory + "/AlbelioCache/" + selectedPlan.ServiceLocationNumber + "/plans/" + selectedPlan.Path;

        if (File.Exists(path))
        {
            ImageSizeResult imageSize = DependencyService.Get<IImageSizeCalculator>().GetRealImageSize(path);

            crosshairZoomContainer.ImageSize = imageSize;

            // Fits the image width to the screen; for example, a screen width of 400 and an image
            // 2000 pixels wide give 0.2.
            float scale = (float)Albelio.Solrimex.MobileMaui.App.ScreenWidth / imageSize.Width;

            // stel afbeelding in
            AbsoluteLayout.SetLayoutFlags(crosshairMapImage, AbsoluteLayoutFlags.None);
            // The image is placed at its full pixel size with absolute bounds, and zooming is left
            // to the container's scale.
            AbsoluteLayout.SetLayoutBounds(crosshairMapImage, new Rect(0, 0, imageSize.Width, imageSize.Height));
            crosshairMapImage.Source = null;

            GC.Collect();

            crosshairMapImage.Source = path;

            crosshairZoomContainer.InitialScale(scale);

            if (marker != null && marker.Plan_Id == selectedPlan.Id)
            {
                // For example, an image 4000 pixels wide for a plan of width 2000 gives scaleX 2,
                // so X 500 becomes 1000.
                float scaleX = (float)crosshairZoomContainer.ImageSize.Width / (float)selectedPlan.Width;
                float realX = (marker.XPosition * scaleX);

                float scaleY = (float)crosshairZoomContainer.ImageSize.Height / (float)selectedPlan.Height;
                float realY = (marker.YPosition * scaleY);

                var heightScale = crosshairZoomContainer.Content.Height / (float)crosshairZoomContainer.ImageSize.Height;
                var widthScale = crosshairZoomContainer.Content.Width / (float)crosshairZoomContainer.ImageSize.Width;

                // The container's current scale is divided by the ratio of content size to image
                // size. Width is used for images wider than tall, height otherwise.
                var newScale = (float)(crosshairZoomContainer.Content.Scale / ((float)crosshairZoomContainer.ImageSize.Width > (float)crosshairZoomContainer.ImageSize.Height ? widthScale : heightScale));

                // Anything over 5 becomes 5, and 1 or less jumps to 3. For example, Content.Scale
                // 1 with content as wide as a landscape image gives 1, which is raised to 3.
                if (newScale > 5)
                {
                    newScale = 5;
                }

                if (newScale <= 1f)
                {
                    newScale = 3f;
                }

                // Pixel positions are truncated to whole numbers here.
                crosshairZoomContainer.MoveToRealPosition((int)realX, (int)realY, newScale);
            }


            // The marker is drawn whenever the image file exists, even when the zoom step above
            // was skipped.
            this.addMarker(Transit.Marker);

        }
        else
        {
            // The NoMapFound text has its {Path} placeholder replaced by the plan's relative path.
            Application.Current.MainPage.DisplayAlert(AlbelioTranslations.AppResources.NotFound, AlbelioTranslations.AppResources.NoMapFound.Replace("{Path}", selectedPlan.Path), AlbelioTranslations.AppResources.Ok);
        }
    }

    private void addMarker(Marker marker, bool isSelected = false)
    {
        // The square's side is 0.9 percent of the image width, for example 36 pixels on a 4000
        // pixel image.
        var boundSize = crosshairZoomContainer.ImageSize.Width * 0.009;

        var zoomFrame = new ZoomFrame()
        {
            BackgroundColor = MarkerHelper.ColorByState(marker.MarkerState),
            Marker = marker,
        };

        var scaleX = (float)crosshairZoomContainer.ImageSize.Width / (float)selectedPlan.Width;
        var scaleY = (float)crosshairZoomContainer.ImageSize.Height / (float)selectedPlan.Height;

        // Half the side is subtracted so the square is centered on the marker. For example, X 500
        // with scaleX 2 and side 36 gives a left edge of 982.
        AbsoluteLayout.SetLayoutBounds(zoomFrame, new Rect((marker.XPosition * scaleX) - (boundSize / 2), (marker.YPosition * scaleY) - (boundSize / 2), boundSize, boundSize));
        AbsoluteLayout.SetLayoutFlags(zoomFrame, AbsoluteLayoutFlags.None);
        crosshairContainerAbsoluteLayout.Children.Add(zoomFrame);
    }
}
