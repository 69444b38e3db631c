/*
 * Lets the user pick a floor plan from a location tree, preview it, then place a crosshair on the
 * full plan to record where a transit sits. A plan tapped in the tree becomes chosenPlan and is
 * shown in the preview. IsValidForNextPage promotes it to selectedPlan and loadSelectedPlan
 * switches to the crosshair view. saveMarkerPosition converts the crosshair point from image
 * pixels to plan units and writes it into TransitInputViewModel's Transit and Marker. The chosen
 * and selected plans, imageSize, dotsOnMap and the visibility of treeGrid versus
 * crosshairAbsoluteContainer form shared state. WorksheetViewModel and TransitInputViewModel must
 * be set before OnAppearing runs.
 */
using Albelio.Solrimex.Mobile.Api;
using Albelio.Solrimex.Mobile.Controls;
using Albelio.Solrimex.Mobile.Helpers;
using Albelio.Solrimex.Mobile.Interfaces;
using Albelio.Solrimex.Mobile.Models;
using Albelio.Solrimex.Mobile.Repositories;
using Albelio.Solrimex.Mobile.ViewModels;
using Albelio.Solrimex.Mobile.Views.LocationComponents;
using Albelio.Solrimex.MobileMaui;
using AlbelioTranslations;
using Microsoft.Extensions.Logging;
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Graphics.Platform;
using Microsoft.Maui.Layouts;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace Albelio.Solrimex.Mobile.Views.Transits;

public partial class TransitWizardLocationPageView : ContentView, IAlbelioPaginationPage, IAlbelioTabPage
{
    /// <summary>
    /// Pixel size of the plan image decoded most recently, by either the preview or the crosshair
    /// load; its Scale is always 1.
    /// </summary>
    private ImageSizeResult imageSize;
    private Document selectedDocument;
    /// <summary>
    /// Plan picked in the tree and previewed; it differs from selectedPlan until IsValidForNextPage
    /// promotes it.
    /// </summary>
    private Plan chosenPlan;
    /// <summary>
    /// Plan currently loaded under the crosshair; it is reset to null when its image file is
    /// missing.
    /// </summary>
    private Plan selectedPlan;

    /// <summary>
    /// When true, a moved crosshair always overwrites the marker position on the next step; when
    /// false, an existing complete marker is kept.
    /// </summary>
    public bool AlwaysSavePosition { get; set; } = false;
    /// <summary>
    /// Dots drawn for earlier markers, tracked so removeDotsFromMap removes exactly these views and
    /// leaves the rest of the layout alone.
    /// </summary>
    public List<Microsoft.Maui.Controls.View> dotsOnMap = new List<Microsoft.Maui.Controls.View>();

    private double width;
    private double height;
    /// <summary>
    /// Makes OnAppearing run its loading only once per instance.
    /// </summary>
    private bool isAppeared;

    public TransitWizardLocationPageView()
	{
		InitializeComponent();

        locationComponentTreeView.TaggedLabelPressed += LocationComponentTreeView_TaggedLabelPressed;

        crosshairZoomContainer.ZoomFinished += CrosshairZoomContainer_ZoomFinished;
    }

    /// <summary>
    /// Reacts only to labels tagged "plan"; tapping the plan that is already chosen only resizes
    /// the row.
    /// </summary>
    private void LocationComponentTreeView_TaggedLabelPressed(object sender, TaggedLabelPressedEventArgs e)
    {
        if (e.Key == "plan")
        {
            lcRowDefinition.Height = new GridLength(200);
            if (chosenPlan != (Plan)e.Obj)
            {
                chosenPlan = (Plan)e.Obj;

                // Plan images are read from a per-service-location cache under the app data
                // directory.
                string path = FileSystem.AppDataDirectory + "/AlbelioCache/" + chosenPlan.ServiceLocationNumber + "/plans/" + chosenPlan.Path;
                if (File.Exists(path))
                {
                    imageSize = getImageSizeResult(path);

                    previewZoomContainer.ImageSize = imageSize;

                    // Fits the whole image into the preview. For example, a 1000x1000 image in a
                    // 200-high preview on a 400-wide screen gives min(0.4, 0.2) = 0.2, so height
                    // limits.
                    var scaleToFitHeight = (float)previewZoomContainer.Height / imageSize.Height;
                    var scaleToFitWidth = (float)App.ScreenWidth / imageSize.Width;


                    var scaleToFit = Math.Min(scaleToFitWidth, scaleToFitHeight);

                    // Lays the image out at its native pixel size, so the zoom container's
                    // coordinates match image pixels.
                    AbsoluteLayout.SetLayoutFlags(previewMapImage, AbsoluteLayoutFlags.None);
                    AbsoluteLayout.SetLayoutBounds(previewMapImage, new Rect(0, 0, imageSize.Width, imageSize.Height));
                    
                    previewMapImage.Source = null;
                    previewMapImage.Source = path;
                    previewZoomContainer.InitialScale(scaleToFit);
                }

                // Stored so OnAppearing can reopen this plan when no marker position exists.
                Preferences.Set("lastUsedPlan", chosenPlan.Id);
            }
        }
    }

    protected override void OnSizeAllocated(double width, double height)
    {
        base.OnSizeAllocated(width, height);
    }

    /// <summary>
    /// Decodes the whole image only to read its dimensions, truncating them to int.
    /// </summary>
    private ImageSizeResult getImageSizeResult(string path)
    {
        ImageSizeResult result = null;

        using (var stream = File.OpenRead(path))
        {
            var image = PlatformImage.FromStream(stream);

            result = new ImageSizeResult();
            result.Width = (int)image.Width;
            result.Height = (int)image.Height;
            result.Scale = 1;

            image.Dispose();
        }
        return result;
    }

    /// <summary>
    /// Switches to crosshair mode and shows selectedPlan fitted to screen width. If the file is
    /// missing, it alerts, returns to the tree and clears selectedPlan.
    /// </summary>
    private void loadSelectedPlan(Marker selectedMarker = null)
    {

        treeGrid.IsVisible = false;
        crosshairAbsoluteContainer.IsVisible = true;

        pageTitleLabel.Text = selectedPlan.Name;
        chosenPlan = selectedPlan;

        string path = FileSystem.AppDataDirectory + "/AlbelioCache/" + selectedPlan.ServiceLocationNumber + "/plans/" + selectedPlan.Path;
        if (File.Exists(path))
        {
            imageSize = getImageSizeResult(path);

            crosshairZoomContainer.ImageSize = imageSize;

            // Fits width only, unlike the preview, which also fits height.
            var scaleToFit = (float)App.ScreenWidth / imageSize.Width;

            AbsoluteLayout.SetLayoutFlags(crosshairMapImage, AbsoluteLayoutFlags.None);
            AbsoluteLayout.SetLayoutBounds(crosshairMapImage, new Rect(0, 0, imageSize.Width, imageSize.Height));

            crosshairMapImage.Source = null;
            crosshairMapImage.Source = path;
            crosshairZoomContainer.InitialScale(scaleToFit);


            // Marker positions are stored in plan units. For example, plan width 500 and image
            // width 2000 give a ratio of 4, so marker X 100 becomes pixel 400.
            if (selectedMarker != null && selectedMarker.Plan_Id == selectedPlan.Id)
            {
                var imageRatio = (float)crosshairZoomContainer.ImageSize.Width / selectedPlan.Width;
                var markerImageX = selectedMarker.XPosition * imageRatio;

                var imageHeightRatio = (float)crosshairZoomContainer.ImageSize.Height / selectedPlan.Height;
                var markerImageY = selectedMarker.YPosition * imageHeightRatio;


                var screenHeight = crosshairZoomContainer.Content.Height;
                var screenWidth = crosshairZoomContainer.Content.Width;

                var heightRatio = screenHeight / crosshairZoomContainer.ImageSize.Height;
                var widthRatio = screenWidth / crosshairZoomContainer.ImageSize.Width;


                // Divides the current scale by the fit ratio of the longer image side, then clamps
                // it: above 5 becomes 5, and 1 or below becomes 3.
                float scale = (float)crosshairZoomContainer.Content.Scale / ((float)crosshairZoomContainer.ImageSize.Width > (float)crosshairZoomContainer.ImageSize.Height ? (float)widthRatio : (float)heightRatio);

                if (scale > 5)
                {
                    scale = 5;
                }

                if (scale <= 1)
                {
                    scale = 3;
                }

                crosshairZoomContainer.MoveToRealPosition((int)markerImageX, (int)markerImageY, scale);
            }


            // Replaces the old dots with up to the last 50 markers of this plan, leaving out the
            // marker being edited so it is not drawn under the crosshair.
            removeDotsFromMap();

            var markerList = MarkerRepository.FindLast50ByPlan(selectedPlan.Id);

            if (selectedMarker != null && !string.IsNullOrWhiteSpace(selectedMarker.InternalKey))
            {
                markerList = markerList.FindAll(x => x.InternalKey != selectedMarker.InternalKey);
            }

            foreach (var marker in markerList)
            {
                addMarker(marker);
            }


            // Raised only after a successful load.
            if (PlanSelected != null)
            {
                PlanSelected(this, selectedPlan);
            }
        }
        else
        {
            // The alert is not awaited, so the view reverts to the tree at once.
            Microsoft.Maui.Controls.Application.Current.MainPage.DisplayAlert(AppResources.NotFound, AppResources.NoMapFound.Replace("{Path}",selectedPlan.Path), AppResources.Ok);

            treeGrid.IsVisible = true;
            crosshairAbsoluteContainer.IsVisible = false;
            selectedPlan = null;
        }
       
    }

    /// <summary>
    /// The dot is 0.9% of the image width and centered on the marker's pixel position. For example,
    /// a 2000 px wide image gives an 18 px dot offset by 9.
    /// </summary>
    private void addMarker(Marker marker, bool isSelected = false)
    {
        double size = crosshairZoomContainer.ImageSize.Width * 0.009;
        var dot = new ZoomFrame();
        dot.BackgroundColor = MarkerHelper.ColorByState(marker.MarkerState);

        dot.Marker = marker;

        var imageRatio = (float)crosshairZoomContainer.ImageSize.Width / (float)selectedPlan.Width;
        var imageRatioHeight = (float)crosshairZoomContainer.ImageSize.Height / (float)selectedPlan.Height;

        AbsoluteLayout.SetLayoutFlags(dot, AbsoluteLayoutFlags.None);
        AbsoluteLayout.SetLayoutBounds(dot, new Rect(marker.XPosition * imageRatio - (size / 2), marker.YPosition * imageRatioHeight - (size / 2), size, size));
        crosshairContainerAbsoluteLayout.Add(dot);

        dotsOnMap.Add(dot);

    }

    private void removeDotsFromMap()
    {
        foreach (var dot in dotsOnMap)
        {
            crosshairContainerAbsoluteLayout.Children.Remove(dot);
        }

        dotsOnMap.Clear();
    }

    public event EventHandler<Plan> PlanSelected;

    public WorksheetViewModel WorksheetViewModel { get; set; }
    public TransitInputViewModel TransitInputViewModel { get; set; }
    public event EventHandler toNextPage;

    /// <summary>
    /// Going back from the crosshair view shows the tree again and blocks leaving the page; from
    /// the tree view it allows leaving.
    /// </summary>
    public bool IsValidForPrefPage()
    {
        if (crosshairAbsoluteContainer.IsVisible)
        {
            treeGrid.IsVisible = true;
            crosshairAbsoluteContainer.IsVisible = false;
        }
        else
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Steps through the page state and returns true only when the page may advance. A newly chosen
    /// plan is loaded, a hidden crosshair is shown again, and a moved crosshair is saved.
    /// </summary>
    public bool IsValidForNextPage()
    {
        if (chosenPlan != null)
        {
            if (chosenPlan != selectedPlan)
            {
                // Promotes the previewed plan and stays on the page so the user can place the
                // crosshair.
                selectedPlan = chosenPlan;

                loadSelectedPlan();
                return false;
            }
            else
            {
                // Same plan, but the crosshair view is hidden, so it is shown again instead of
                // advancing.
                if (selectedPlan != null && crosshairAbsoluteContainer.IsVisible == false)
                {
                    treeGrid.IsVisible = false;
                    crosshairAbsoluteContainer.IsVisible = true;
                    return false;
                }
                else
                {
                    if (selectedPlan != null)
                    {
                        if (treeGrid.IsVisible)
                        {
                            treeGrid.IsVisible = false;
                            crosshairAbsoluteContainer.IsVisible = true;
                            return false;
                        }
                        else
                        {
                            // Only a moved crosshair is saved here. An existing marker with a
                            // positive position and a key is kept unless AlwaysSavePosition is
                            // true; savePositionButton is the explicit way to update it.
                            if (crosshairZoomContainer.IsMoved)
                            {
                                if (AlwaysSavePosition == false && TransitInputViewModel.Marker != null && TransitInputViewModel.Marker.XPosition > 0 && TransitInputViewModel.Marker.YPosition > 0 && !string.IsNullOrWhiteSpace(TransitInputViewModel.Marker.InternalKey))
                                {
                                    return true;
                                }
                                else
                                {
                                    saveMarkerPosition();

                                    return true;
                                }

                            }
                        }
                    }

                    // The crosshair was not moved, so the page advances only if the marker already
                    // has a positive position and a key.
                    if (TransitInputViewModel.Marker != null && TransitInputViewModel.Marker.XPosition > 0 && TransitInputViewModel.Marker.YPosition > 0 && !string.IsNullOrWhiteSpace(TransitInputViewModel.Marker.InternalKey))
                    {
                        return true;
                    }
                }
            }
        }


        return false;
    }

    /// <summary>
    /// Converts crosshair pixels to plan units by dividing by the image/plan ratio. For example, x
    /// 400 with image width 2000 and plan width 500 gives 400 / 4 = 100.
    /// </summary>
    private void saveMarkerPosition()
    {
        (double x, double y) = crosshairZoomContainer.CalculateCrossHair();


        TransitInputViewModel.Transit.Floor_plan = selectedPlan.Id.ToString();
       
        TransitInputViewModel.Transit.x_plan = (int)((float)x / ((float)crosshairZoomContainer.ImageSize.Width / (float)selectedPlan.Width));
        TransitInputViewModel.Transit.y_plan = (int)((float)y / ((float)crosshairZoomContainer.ImageSize.Height / (float)selectedPlan.Height));
        
        // Floor and Room are overwritten only when the plan has a value, so empty plan fields keep
        // the transit's own values.
        if (!string.IsNullOrWhiteSpace(selectedPlan.Floor))
        {
            TransitInputViewModel.Transit.Floor = selectedPlan.Floor;
        }

        if (!string.IsNullOrWhiteSpace(selectedPlan.Room))
        {
            TransitInputViewModel.Transit.Room = selectedPlan.Room;
        }

        // A new marker is flagged Inserted; an existing marker becomes Updated unless it is still
        // Inserted, which keeps unsynced inserts as inserts.
        if (TransitInputViewModel.Marker == null)
        {
            TransitInputViewModel.Marker = new Marker();
            TransitInputViewModel.Marker.RecordStatus = Albelio.Solrimex.Api.LocalRecordStatus.Inserted;
        }
        else if (TransitInputViewModel.Marker.RecordStatus != Albelio.Solrimex.Api.LocalRecordStatus.Inserted)
        {
            TransitInputViewModel.Marker.RecordStatus = Albelio.Solrimex.Api.LocalRecordStatus.Updated;
        }


        TransitInputViewModel.Marker.Plan_Id = selectedPlan.Id;
        TransitInputViewModel.Marker.XPosition = TransitInputViewModel.Transit.x_plan;
        TransitInputViewModel.Marker.YPosition = TransitInputViewModel.Transit.y_plan;
    }

    public void OnAppearing()
    {
        if (isAppeared)
        {
            return;
        }

        isAppeared = true;

        // Loads the tree for the worksheet's location; its Plans list is then searched below.
        locationComponentTreeView.LoadLocationComponents(WorksheetViewModel.LocationCode);

        // An existing positioned marker reopens its plan and zooms to it after a 1000 ms delay.
        // The load runs on the main thread because it changes views.
        if (TransitInputViewModel.Marker != null && TransitInputViewModel.Marker.XPosition > 0 && TransitInputViewModel.Marker.YPosition > 0)
        {
            selectedPlan = locationComponentTreeView.Plans.Find(x => x.Id == TransitInputViewModel.Marker.Plan_Id);

            if (selectedPlan != null)
            {
                treeGrid.IsVisible = false;
                crosshairAbsoluteContainer.IsVisible = true;

                Task.Run(async () =>
                {
                    await Task.Delay(1000);

                    MainThread.BeginInvokeOnMainThread(() =>
                    {
                        loadSelectedPlan(TransitInputViewModel.Marker);
                    });
                });
            }
        }
        else if (Preferences.ContainsKey("lastUsedPlan"))
        {
            var lastPlanId = Preferences.Get("lastUsedPlan", 0);
            if (locationComponentTreeView.Plans != null)
            {
                selectedPlan = locationComponentTreeView.Plans.Find(x => x.Id == lastPlanId);

                if (selectedPlan != null)
                {
                    Task.Run(async () =>
                    {
                        await Task.Delay(1500);

                        MainThread.BeginInvokeOnMainThread(() =>
                        {
                            // Forces a layout pass before loadSelectedPlan fits the image to the
                            // container.
                            ForceLayout();

                            loadSelectedPlan();
                        });
                    });
                }
            }
        }
    }

    /// <summary>
    /// Explicitly overwrites the saved position, then hides the button until the crosshair moves
    /// again.
    /// </summary>
    private void savePositionButton_Pressed(object sender, EventArgs e)
    {
        saveMarkerPosition();
        savePositionButton.IsVisible = false;

        Microsoft.Maui.Controls.Application.Current.MainPage.DisplayAlert(AppResources.PositionUpdated, AppResources.UpdatedTransitPosition, AppResources.Ok);
    }

    /// <summary>
    /// Offers the save button only for an already saved marker after the crosshair moved, since
    /// IsValidForNextPage keeps such a marker unless AlwaysSavePosition is set.
    /// </summary>
    private void CrosshairZoomContainer_ZoomFinished(object sender, double e)
    {
        if (crosshairZoomContainer.IsMoved && TransitInputViewModel.Marker != null && TransitInputViewModel.Marker.XPosition > 0 && TransitInputViewModel.Marker.YPosition > 0 && !string.IsNullOrWhiteSpace(TransitInputViewModel.Marker.InternalKey))
        {
            savePositionButton.IsVisible = true;
        }
    }
}
