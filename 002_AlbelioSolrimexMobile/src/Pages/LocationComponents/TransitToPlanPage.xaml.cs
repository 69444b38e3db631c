/*
 * Lets the user pick a floor plan for a transit from a location-component tree and then place a
 * crosshair on the plan image to record the transit's position. Tapping a plan in the tree sets
 * chosenPlan and shows a preview. The next button, the stored last-used plan or an existing marker
 * makes it selectedPlan, and loadSelectedPlan switches to the crosshair view, scales the image and
 * draws the plan's other markers as dots. Saving converts the crosshair's image-pixel position
 * back to plan coordinates and writes it into the Transit and Marker of the shared
 * TransitDefViewModel. That view model must be set before the page appears, because OnAppearing
 * reads it.
 */
using Microsoft.Maui.Layouts;
using Albelio.Solrimex.Api;
using Albelio.Solrimex.Mobile.Controls;
using Albelio.Solrimex.Mobile.Helpers;
using Albelio.Solrimex.Mobile.Interfaces;
using Albelio.Solrimex.Mobile.Repositories;
using Albelio.Solrimex.Mobile.ViewModels;
using Albelio.Solrimex.Mobile.Views.LocationComponents;
using Albelio.Solrimex.MobileMaui;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Storage;
using Newtonsoft.Json;
using Image = Microsoft.Maui.Controls.Image;
using IImageSizeCalculator = Albelio.Solrimex.Mobile.Interfaces.IImageSizeCalculator;
using Plan = Albelio.Solrimex.Mobile.Models.Plan;
using Marker = Albelio.Solrimex.Mobile.Models.Marker;
using Document = Albelio.Solrimex.Mobile.Models.Document;

namespace Albelio.Solrimex.Mobile.Pages.LocationComponents;

public partial class TransitToPlanPage : ContentPage
{
    /// <summary>
    /// Pixel size of the plan image file currently shown. It is read from the file and serves as
    /// the display space in every ratio against the plan's own Width and Height.
    /// </summary>
    private ImageSizeResult imageSize;
    private Document selectedDocument;
    /// <summary>
    /// OnAppearing fires each time the page becomes visible again, so this flag keeps its setup to
    /// the first time.
    /// </summary>
    private bool isAppeared;
    /// <summary>
    /// chosenPlan is the plan last tapped in the tree or last loaded, and selectedPlan is the one
    /// shown under the crosshair and saved. nextButton_Pressed compares them by reference to decide
    /// whether to reload.
    /// </summary>
    private Plan chosenPlan;
    private Plan selectedPlan;

    public event EventHandler<Plan> PlanSelected;

    public TransitDefViewModel TransitDefViewModel { get; set; }

    /// <summary>
    /// Marker frames added to crosshairContainerAbsoluteLayout, tracked so removeDotsFromMap can
    /// take exactly these out again.
    /// </summary>
    public List<View> dotsOnMap = new();
    private double width;
    private double height;

    public TransitToPlanPage()
    {
        InitializeComponent();
        locationComponentTreeView.TaggedLabelPressed += LocationComponentTreeView_TaggedLabelPressed;
        crosshairZoomContainer.ZoomFinished += CrosshairZoomContainer_ZoomFinished;
    }

    private async void cancelButton_Clicked(System.Object sender, System.EventArgs e)
    {
        // Cancel clears the marker on the shared view model only when it was never placed, so a
        // stored marker is kept.
        if (TransitDefViewModel.Marker != null && (TransitDefViewModel.Marker.XPosition <= 0 || TransitDefViewModel.Marker.YPosition <= 0))
        {
            TransitDefViewModel.Marker = null;
        }
        await Navigation.PopModalAsync();
    }

    private async void saveButton_Clicked(object sender, EventArgs e)
    {
        // Saving needs a selected plan and either a moved crosshair or a marker with positive
        // coordinates. Otherwise the click does nothing and the page stays open.
        if (selectedPlan != null && (crosshairZoomContainer.IsMoved || (TransitDefViewModel.Marker != null && TransitDefViewModel.Marker.XPosition > 0 && TransitDefViewModel.Marker.YPosition > 0)))
        {
            saveMarkerPosition();

            await Navigation.PopModalAsync();
        }
    }
    protected override void OnAppearing()
    {
        if (isAppeared)
        {
            return;
        }

        isAppeared = true;

        // The Plans list searched below comes from the tree loaded for the transit's location.
        locationComponentTreeView.LoadLocationComponents(TransitDefViewModel.Transit.Location_code);

        // A marker that was already placed skips the tree and opens its plan directly.
        if (TransitDefViewModel.Marker != null && TransitDefViewModel.Marker.XPosition > 0 && TransitDefViewModel.Marker.YPosition > 0)
        {
            treeGrid.IsVisible = false;
            crosshairAbsoluteContainer.IsVisible = true;

            selectedPlan = locationComponentTreeView.Plans.Find(x => x.Id == TransitDefViewModel.Marker.Plan_Id);
            if (selectedPlan != null)
            {
                // The load is delayed 500 ms and then marshalled back to the main thread, where UI
                // elements must be changed. OnSizeAllocated will not load this plan because the
                // crosshair container is already visible, so this deferred call is the one that
                // shows it with the marker.
                Task.Run(async () =>
                {
                    await Task.Delay(500);

                    //do something on main thread
                    MainThread.BeginInvokeOnMainThread(() =>
                    {
                        loadSelectedPlan(TransitDefViewModel.Marker);

                    });
                });
            }
        }
        else
        {
            //om pas de laatste plan te tonen voor betere UX
            if (Preferences.ContainsKey("lastUsedPlan"))
            {
                // Without a placed marker, the last used plan id preselects a plan. Because the
                // crosshair view is still hidden, OnSizeAllocated then loads it. If the id is
                // missing or unmatched, selectedPlan stays null and the tree stays shown.
                int lastPlanId = Preferences.Get("lastUsedPlan", 0);
                if (locationComponentTreeView.Plans != null)
                {
                    selectedPlan = locationComponentTreeView.Plans.Find(x => x.Id == lastPlanId);
                }
            }
        }


    }

    private void LocationComponentTreeView_TaggedLabelPressed(object sender, TaggedLabelPressedEventArgs e)
    {
        // Only plan labels react, and tapping the same plan object again does nothing.
        if (e.Key == "plan" && chosenPlan != e.Obj as Plan)
        {
            chosenPlan = e.Obj as Plan;
            // Cached plan images live under the app data directory as AlbelioCache/<service
            // location number>/plans/<plan path>.
            var path = FileSystem.AppDataDirectory + "/AlbelioCache/" + chosenPlan.ServiceLocationNumber + "/plans/" + chosenPlan.Path;

            if (File.Exists(path))
            {
                imageSize = DependencyService.Get<IImageSizeCalculator>().GetRealImageSize(path);

                previewZoomContainer.ImageSize = imageSize;

                // Fits the image width to the screen width, e.g. screen 1080 and image 4320 give a
                // scale of 0.25.
                float initialScaleX = (float)App.ScreenWidth / imageSize.Width;

                AbsoluteLayout.SetLayoutFlags(previewMapImage, AbsoluteLayoutFlags.None);
                AbsoluteLayout.SetLayoutBounds(previewMapImage, new Rect(0, 0, imageSize.Width, imageSize.Height));

                // Clearing the source and collecting before setting the new path lets the previous
                // bitmap be freed before the next large one loads.
                previewMapImage.Source = null;
                GC.Collect();
                previewMapImage.Source = path;

                previewZoomContainer.InitialScale(initialScaleX);

            }
            //Voor UX, bij tweede bezoek maar plan tonen waar de marker stond
            Preferences.Set("lastUsedPlan", chosenPlan.Id);
        }
    }

    protected override void OnSizeAllocated(double width, double height)
    {
        base.OnSizeAllocated(width, height);

        // A selected plan is shown on the first layout pass. Once it is shown, a new page size,
        // for example on rotation, keeps the plan, zoom and crosshair as they are.
        if (selectedPlan != null && !crosshairAbsoluteContainer.IsVisible)
        {
            loadSelectedPlan();
        }
    }

    private void loadSelectedPlan(Marker selectedMarker = null)
    {
        treeGrid.IsVisible = false;
        crosshairAbsoluteContainer.IsVisible = true;

        pageTitleLabel.Text = selectedPlan.Name;

        chosenPlan = selectedPlan;
        var path = FileSystem.AppDataDirectory + "/AlbelioCache/" + selectedPlan.ServiceLocationNumber + "/plans/" + selectedPlan.Path;

        if (File.Exists(path))
        {
            imageSize = DependencyService.Get<IImageSizeCalculator>().GetRealImageSize(path);

            crosshairZoomContainer.ImageSize = imageSize;

            float initialScaleX = (float)App.ScreenWidth / imageSize.Width;

            AbsoluteLayout.SetLayoutFlags(crosshairMapImage, AbsoluteLayoutFlags.None);
            AbsoluteLayout.SetLayoutBounds(crosshairMapImage, new Rect(0, 0, imageSize.Width, imageSize.Height));

            crosshairMapImage.Source = null;
            GC.Collect();
            crosshairMapImage.Source = path;

            crosshairZoomContainer.InitialScale(initialScaleX);

            if (selectedMarker != null && selectedMarker.Plan_Id == selectedPlan.Id)
            {
                // Marker positions are in plan coordinates and are scaled to image pixels, e.g.
                // plan width 1000, image width 4000 gives ratio 4, so XPosition 250 becomes 1000.
                var widthRatio = (float)(crosshairZoomContainer.ImageSize.Width) / selectedPlan.Width;
                var locatedX = (int)(selectedMarker.XPosition * widthRatio);

                var heightRatio = (float)(crosshairZoomContainer.ImageSize.Height) / selectedPlan.Height;
                var locatedY = (int)(selectedMarker.YPosition * heightRatio);

                var contentHeightRatio = crosshairZoomContainer.Content.Height / (float)crosshairZoomContainer.ImageSize.Height;
                var contentWidthRatio = crosshairZoomContainer.Content.Width / (float)crosshairZoomContainer.ImageSize.Width;

                // The zoom is the content scale divided by the content-to-image size ratio along
                // the image's longer side. Values above 5 are capped at 5, and values at or below
                // 1 become 3. For example, content width 2000 on a 4000-wide image gives ratio
                // 0.5, and scale 0.25 gives zoom 0.5, which is raised to 3.
                var zoom = crosshairZoomContainer.Content.Scale / (crosshairZoomContainer.ImageSize.Width > crosshairZoomContainer.ImageSize.Height ? contentWidthRatio : contentHeightRatio);

                if (zoom > 5)
                {
                    zoom = 5f;
                }

                if (zoom <= 1)
                {
                    zoom = 3f;
                }

                crosshairZoomContainer.MoveToRealPosition(locatedX, locatedY, (float)zoom);
            }

            // Old dots are removed first. This method can run more than once for the page, and
            // without this the dots would pile up.
            removeDotsFromMap();

            // Other markers on the same plan are drawn as dots. The marker being edited is left
            // out by InternalKey, and when it has no key every marker on the plan is drawn.
            var markers = MarkerRepository.FindByPlan(selectedPlan.Id);

            if (selectedMarker != null && !string.IsNullOrWhiteSpace(selectedMarker.InternalKey))
            {
                markers = markers.FindAll(x => x.InternalKey != selectedMarker.InternalKey);
            }

            foreach (var marker in markers)
            {
                addMarker(marker);
            }

            // Raised only after the plan image was found and shown.
            if (PlanSelected != null)
            {
                PlanSelected(this, selectedPlan);
            }
        }
        else
        {
            // A missing image file shows an alert with the path filled in and returns to the tree.
            // Clearing selectedPlan makes save and OnSizeAllocated do nothing until another plan
            // is loaded.
            Application.Current.MainPage.DisplayAlert(AlbelioTranslations.AppResources.NotFound, AlbelioTranslations.AppResources.NoMapFound.Replace("{Path}", selectedPlan.Path), AlbelioTranslations.AppResources.Ok);

            treeGrid.IsVisible = true;
            crosshairAbsoluteContainer.IsVisible = false;
            selectedPlan = null;
        }
    }

    private void addMarker(Marker marker, bool isSelected = false)
    {
        // The dot diameter is 0.9% of the image width, e.g. 36 px on a 4000-wide image. The bounds
        // are shifted by half of it so the dot is centred on the point: plan x 250 at ratio 4
        // gives a left edge of 1000 - 18 = 982.
        var circleSize = crosshairZoomContainer.ImageSize.Width * 0.009;

        ZoomFrame zoomFrame = new ZoomFrame();

        zoomFrame.BackgroundColor = MarkerHelper.ColorByState(marker.MarkerState);
        zoomFrame.Marker = marker;

        float ratioX = (float)crosshairZoomContainer.ImageSize.Width / (float)selectedPlan.Width;
        float ratioY = (float)crosshairZoomContainer.ImageSize.Height / (float)selectedPlan.Height;

        AbsoluteLayout.SetLayoutBounds(zoomFrame, new Rect(marker.XPosition * ratioX - (circleSize / 2), marker.YPosition * ratioY - (circleSize / 2), circleSize, circleSize));
        AbsoluteLayout.SetLayoutFlags(zoomFrame, AbsoluteLayoutFlags.None);

        crosshairContainerAbsoluteLayout.Children.Add(zoomFrame);

        dotsOnMap.Add(zoomFrame);
    }

    private void removeDotsFromMap()
    {
        foreach (var dot in dotsOnMap)
        {
            crosshairContainerAbsoluteLayout.Children.Remove(dot);
        }

        dotsOnMap.Clear();
    }

    private void saveMarkerPosition()
    {
        // The crosshair position is used here as image pixels (Item1 x, Item2 y) and divided by
        // the image-to-plan ratio. For example, 1000 at ratio 4 gives plan x 250, and the int cast
        // truncates any fraction.
        var positions = crosshairZoomContainer.CalculateCrossHair();

        TransitDefViewModel.Transit.Floor_plan = selectedPlan.Id.ToString();
        TransitDefViewModel.Transit.x_plan = (int)((float)positions.Item1 / ((float)crosshairZoomContainer.ImageSize.Width / (float)selectedPlan.Width));
        TransitDefViewModel.Transit.y_plan = (int)((float)positions.Item2 / ((float)crosshairZoomContainer.ImageSize.Height / (float)selectedPlan.Height));

        // The plan's Floor and Room are only copied into a transit that has none of its own.
        if (!string.IsNullOrWhiteSpace(selectedPlan.Floor) && string.IsNullOrWhiteSpace(TransitDefViewModel.Transit.Floor))
        {
            TransitDefViewModel.Transit.Floor = selectedPlan.Floor;
        }

        if (!string.IsNullOrWhiteSpace(selectedPlan.Room) && string.IsNullOrWhiteSpace(TransitDefViewModel.Transit.Room))
        {
            TransitDefViewModel.Transit.Room = selectedPlan.Room;
        }


        // A new marker is created as New and Pending. An existing marker becomes Changed unless it
        // is still New, so an unsynced insert is not turned into an update. Every save resets the
        // state to Missing.
        if (TransitDefViewModel.Marker == null)
        {
            TransitDefViewModel.Marker = new();
            TransitDefViewModel.Marker.TransitCode = TransitDefViewModel.Transit.Code;
            TransitDefViewModel.Marker.RecordStatus = LocalRecordStatus.New;
            TransitDefViewModel.Marker.SyncStatus = SyncStatus.Pending;
        }
        else if (TransitDefViewModel.Marker.RecordStatus != LocalRecordStatus.New)
        {
            TransitDefViewModel.Marker.RecordStatus = LocalRecordStatus.Changed;
        }

        TransitDefViewModel.Marker.Plan_Id = selectedPlan.Id;
        TransitDefViewModel.Marker.MarkerState = MarkerState.Missing;
        TransitDefViewModel.Marker.XPosition = TransitDefViewModel.Transit.x_plan;
        TransitDefViewModel.Marker.YPosition = TransitDefViewModel.Transit.y_plan;
    }

    private void CrosshairZoomContainer_ZoomFinished(object sender, double e)
    {
    }

    /// <summary>
    /// Returns from the crosshair view to the tree and drops the selected plan. chosenPlan is kept,
    /// so the next button reloads it.
    /// </summary>
    private void prefButton_Pressed(object sender, EventArgs e)
    {
        if (crosshairAbsoluteContainer.IsVisible)
        {
            selectedPlan = null;

            treeGrid.IsVisible = true;
            crosshairAbsoluteContainer.IsVisible = false;
        }
    }

    /// <summary>
    /// In the tree view the first press loads the chosen plan. Once the crosshair has been moved, a
    /// press saves and closes like the save button, but unlike save it does not accept an unmoved
    /// existing marker.
    /// </summary>
    private void nextButton_Pressed(object sender, EventArgs e)
    {
        if (chosenPlan != null)
        {
            if (chosenPlan != selectedPlan)
            {
                selectedPlan = chosenPlan;

                loadSelectedPlan();
            }
            else if (selectedPlan != null && !crosshairAbsoluteContainer.IsVisible)
            {
                treeGrid.IsVisible = false;
                crosshairAbsoluteContainer.IsVisible = true;
            }
        }

        if (selectedPlan != null)
        {
            if (treeGrid.IsVisible)
            {
                treeGrid.IsVisible = false;
                crosshairAbsoluteContainer.IsVisible = true;
            }

            //voor nu doet next button precies hetzelfde als opslaan
            if (crosshairZoomContainer.IsMoved)
            {
                saveMarkerPosition();

                this.Navigation.PopModalAsync();
            }
        }
    }



}
