/*
 * Shows a plan image with a coloured dot per marker and lets the user pick a marker or open its
 * transit. Pressing a plan in the tree view loads the image from the app cache, clears the old
 * dots and adds one ZoomFrame per marker, scaled from plan coordinates to image pixels. A tap
 * raises MarkerSelected with the marker under the finger, after the user confirms it or chooses
 * one; a long press opens a TransitPage for the chosen marker. ServiceLocationNumber must be set
 * before the page first appears, because the tree is loaded from it only once.
 */
using Albelio.Solrimex.Api;
using System;
using System.Linq;
using AlbelioTranslations;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Layouts;
using Microsoft.Maui.Storage;

namespace Albelio.Solrimex.Mobile.Pages.LocationComponents;

using System.Collections.Generic;
using Api;
using Controls;
using Helpers;
using Interfaces;
using Models;
using Repositories;
using ViewModels;
using Views.LocationComponents;
using AbsoluteLayout = Microsoft.Maui.Controls.AbsoluteLayout;
using Application = Microsoft.Maui.Controls.Application;
using BindingBase = Microsoft.Maui.Controls.BindingBase;
using ContentPage = Microsoft.Maui.Controls.ContentPage;
using DependencyService = Microsoft.Maui.Controls.DependencyService;
using Image = Microsoft.Maui.Controls.Image;
using Label = Microsoft.Maui.Controls.Label;
using View = Microsoft.Maui.Controls.View;

public partial class MarkerFinderPage : ContentPage
{
    /// <summary>
    /// Raised with the marker the user confirms on tap; while no handler is attached, taps do
    /// nothing.
    /// </summary>
    public event EventHandler<Marker> MarkerSelected;
    public string ServiceLocationNumber { get; set; }
    /// <summary>
    /// When set, only markers in this state are loaded for a plan; when null, all of the plan's
    /// markers are loaded.
    /// </summary>
    public MarkerState? PreferredMarkerState { get; set; }

    private Plan selectedPlan;
    private bool isAppeared;
    /// <summary>
    /// Holds the dots currently in the layout; addMarker adds to it and removeDotsFromMap clears it
    /// together with the layout.
    /// </summary>
    public List<View> dotsOnMap = new List<View>();

    public MarkerFinderPage()
    {
        InitializeComponent();

        locationComponentTreeView.TaggedLabelPressed +=
            LocationComponentTreeView_TaggedLabelPressed;
    }

    private async void LocationComponentTreeView_TaggedLabelPressed(object sender,
        TaggedLabelPressedEventArgs e)
    {
        // Only a "plan" tag that differs from the current plan rebuilds the map, so pressing the
        // same plan again does nothing.
        if (e.Key == "plan" && selectedPlan != (Plan)e.Obj)
        {
            this.lcRowDefinition.Height = 200;

            var start = DateTime.Now;
            this.selectedPlan = (Plan)e.Obj;

            // The path is the cache folder, then the service location number, the plans folder and
            // the plan's relative path.
            var imagePath = FileSystem.AppDataDirectory + "/AlbelioCache/" +
                            selectedPlan.ServiceLocationNumber + "/plans/" + selectedPlan.Path;

            var scaler = DependencyService.Get<IImageSizeCalculator>();
            var size = scaler.GetRealImageSize(imagePath);

            framesMapImage.Source = null;
            framesContainer.ImageSize = size;

            // Fits the image width to the page width: with a 400-wide page and a 2000-wide image
            // the scale is 0.2. A zero image width gives a scale of 1.
            var scale = (float)this.Width /
                        (size.Width == 0 ? (float)this.Width : size.Width);

            AbsoluteLayout.SetLayoutFlags(framesMapImage,
                AbsoluteLayoutFlags.None);
            AbsoluteLayout.SetLayoutBounds(framesMapImage,
                new Rect(0, 0, (double)size.Width, (double)size.Height));

            framesMapImage.Source = null;

            var tm = DateTime.Now;

            var afl = this.framesContainerAbsoluteLayout;

            // The container shows an empty layout while the dots are rebuilt between BatchBegin
            // and BatchCommit, and gets the real layout back afterwards.
            this.framesContainer.Content = new AbsoluteLayout();
            afl.BatchBegin();
            removeDotsFromMap();
            List<Marker> loadedMarkers = null;

            if (this.PreferredMarkerState != null)
            {
                loadedMarkers =
                    MarkerRepository.FindByPlanAndState(selectedPlan.Id,
                        this.PreferredMarkerState.Value);
            }
            else
            {
                loadedMarkers = MarkerRepository.FindByPlan(selectedPlan.Id);
            }

            // The dot edge is 1.4% of the image width, so a 2000-pixel image gives 28-pixel dots.
            float dotSize = (float)framesContainer.ImageSize.Width * 0.014f;
            // These map plan coordinates to image pixels. With a plan 1000 wide and an image 2000
            // wide, scaleX is 2, so a marker at X 150 lands at pixel 300.
            var scaleX = (float)framesContainer.ImageSize.Width /
                         (float)this.selectedPlan.Width;
            var scaleY = (float)framesContainer.ImageSize.Height /
                         (float)this.selectedPlan.Height;
            foreach (var marker in loadedMarkers)
            {
                addMarker(marker, dotSize, scaleX, scaleY);
            }

            afl.BatchCommit();

            this.framesContainer.Content = afl;
            Console.WriteLine("Loaded markers " + loadedMarkers.Count + " in plan: " +
                              (DateTime.Now - tm).TotalMilliseconds + " msec");

            var end = DateTime.Now;
            // The image source is set only after the size, the bounds and the dots are in place.
            framesMapImage.Source = imagePath;

            framesContainer.InitialScale(scale);
        }
    }

    protected override void OnAppearing()
    {
        // OnAppearing runs each time the page is shown, for example after a modal opened from it
        // closes, so the flag keeps the tree from loading again.
        if (isAppeared)
        {
            return;
        }

        isAppeared = true;

        locationComponentTreeView.LoadLocationComponents(ServiceLocationNumber);
    }

    private async void AbsoluteLayout_LongPressed(object sender,
        MR.Gestures.LongPressEventArgs e)
    {
    }

    private void PinchToZoomContainer_ZoomFinished(object sender, double e)
    {
    }

    private void addMarker(Marker marker, float size, float scaleX, float scaleY)
    {
        var newView = new ZoomFrame();
        newView.BackgroundColor = MarkerHelper.ColorByState(marker.MarkerState);
        newView.Marker = marker;

        // Centres the dot on the marker: X 150, scaleX 2 and size 28 give a left edge of 300 − 14
        // = 286.
        AbsoluteLayout.SetLayoutBounds(newView, new Rect(
            (marker.XPosition * scaleX) - size / 2d,
            (marker.YPosition * scaleY) - size / 2d,
            (double)size, (double)size));
        this.framesContainerAbsoluteLayout.Children.Add(newView);

        dotsOnMap.Add(newView);
    }

    private void removeDotsFromMap()
    {
        // Takes the first child to be the image view and keeps only it, so the layout must hold at
        // least one child before this runs.
        var imageView = this.framesContainerAbsoluteLayout.Children[0];
        this.framesContainerAbsoluteLayout.Children.Clear();
        this.framesContainerAbsoluteLayout.Children.Add(imageView);
        this.dotsOnMap.Clear();
    }

    private async void cancelPressed(object sender, EventArgs e)
    {
        // Closes this page, which is expected to have been pushed modally.
        await this.Navigation.PopModalAsync();
    }

    private async void framesAbsoluteContainer_LongPressed(object sender,
        MR.Gestures.LongPressEventArgs e)
    {
        // Collects every dot under the press point; the action sheet lists each distinct transit
        // code once.
        var frames = this.framesContainer.GetFrameFromXy(e.Center);
        if (frames != null && frames.Count > 0)
        {
            string action = await Application.Current.MainPage.DisplayActionSheet(
                AppResources.Transits, AppResources.Cancel, null,
                frames.Select(x => x.Marker.TransitCode).Distinct().ToArray());

            if (action != null && action != AppResources.Cancel)
            {
                TransitDefViewModel model = new TransitDefViewModel();
                // Find returns the first frame with the chosen code, so when several markers share
                // a code, the first one is used.
                var chosenMarker = frames.Find(x => x.Marker.TransitCode.Equals(action));
                // A transit definition with this code is tried first. If none exists, the code
                // falls back to survey input for the same code and service location, mapped to a
                // TransitDef along with its units.
                model.Transit = TransitRepository
                    .FindDefByCode(chosenMarker.Marker.TransitCode).FirstOrDefault();

                if (model.Transit != null)
                {
                    model.Marker = chosenMarker.Marker;

                    TransitPage newPage = new TransitPage { Transit = model };

                    // The push is not awaited, so the handler returns while the page is still
                    // opening.
                    _ = Application.Current.MainPage.Navigation.PushModalAsync(newPage);
                }
                else
                {
                    var survey = SurveyRepository.FindInputByCodeAndLocation(
                        chosenMarker.Marker.TransitCode, this.ServiceLocationNumber);

                    if (survey != null)
                    {
                        var newDef = MapperInstance.Instance.Mapper.Map<TransitDef>(survey);

                        model.Transit = newDef;
                        model.UnitsDef = MapperInstance.Instance.Mapper.Map<List<UnitDef>>(
                            UnitRepository.FindInputByGuid(survey.LocalGuid));

                        TransitPage newPage = new TransitPage { Transit = model };

                        _ = Application.Current.MainPage.Navigation.PushModalAsync(newPage);
                    }
                }
            }
        }
    }

    private async void FramesAbsoluteContainer_OnTapped(object sender,
        MR.Gestures.TapEventArgs e)
    {
        if (this.MarkerSelected == null)
        {
            return;
        }

        var frames = this.framesContainer.GetFrameFromXy(e.Center);
        if (frames != null)
        {
            // A single dot under the finger asks for confirmation. Several dots offer a choice by
            // transit code, and cancelling or dismissing the sheet selects nothing.
            if (frames.Count == 1)
            {
                if (await Application.Current.MainPage.DisplayAlert(AppResources.Transit,
                        AppResources.UseCurrentMarkerQuestion,
                        AppResources.Ok, AppResources.Cancel))
                {
                    if (MarkerSelected != null)
                    {
                        MarkerSelected.Invoke(this, frames[0].Marker);
                    }
                }
            }
            else
            {
                if (frames.Count > 1)
                {
                    string action = await Application.Current.MainPage.DisplayActionSheet(
                        AppResources.MakeYourChoice, AppResources.Cancel, null,
                        frames.Select(x => x.Marker.TransitCode).Distinct().ToArray());
                    if (action != null && action != AppResources.Cancel)
                    {
                        var chosenMarker = frames.Find(x => x.Marker.TransitCode.Equals(action));
                        if (chosenMarker != null)
                        {
                            MarkerSelected.Invoke(this, chosenMarker.Marker);
                        }
                    }
                }
            }
        }
    }
}
