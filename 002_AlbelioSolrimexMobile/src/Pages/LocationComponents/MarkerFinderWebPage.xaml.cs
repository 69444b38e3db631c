/*
 * Shows a location component tree for ServiceLocationNumber and, when a plan is tapped, renders
 * that plan with its markers inside a web view built from a cached HTML template. The tap handler
 * fills the markers field, and the navigation handler later searches that same list, so transit
 * links only resolve once a plan has been loaded. Links from the web view that carry transit codes
 * are intercepted and turned into a selection. A single code is confirmed with an alert, while
 * several codes open a ShowMarkersPage list enriched with transit details and photos. The chosen
 * marker is reported through MarkerSelected.
 */
using System.Collections.Generic;
using Microsoft.Maui.Controls;
using Albelio.Solrimex.Mobile.Models;
using Albelio.Solrimex.Mobile.Views.LocationComponents;
using Microsoft.Maui.Graphics.Platform;
using System.IO;
using Newtonsoft.Json;
using Albelio.Solrimex.Mobile.ViewModels;
using System;
using Albelio.Solrimex.Mobile.Helpers;
using System.Linq;
using Albelio.Solrimex.Mobile.Repositories;
using System.Web;
using Albelio.Solrimex.Mobile.Interfaces;
using Albelio.Solrimex.Mobile.Services;
using Albelio.Solrimex.Api;

namespace Albelio.Solrimex.Mobile.Pages.LocationComponents
{
    public partial class MarkerFinderWebPage : ContentPage
    {
        public event EventHandler<Marker> MarkerSelected;
        public string ServiceLocationNumber { get; set; }
        public MarkerState? PreferredMarkerState { get; set; }

        /// <summary>
        /// OnAppearing runs again each time the page shows, for example after a pushed modal is
        /// popped. This flag keeps the tree from being reloaded and losing its state.
        /// </summary>
        private bool isAppeared = false;

        public MarkerFinderWebPage()
        {
            InitializeComponent();
            locationComponentTreeView.TaggedLabelPressed += LocationComponentTreeView_TaggedLabelPressed;
        }

        protected override async void OnAppearing()
        {
            if (isAppeared)
            {
                return;
            }
            isAppeared = true;
            locationComponentTreeView.LoadLocationComponents(ServiceLocationNumber);
        }

        private Plan selectedPlan = null;
        private List<MarkerViewModel> markers;
        private async void LocationComponentTreeView_TaggedLabelPressed(object sender, TaggedLabelPressedEventArgs e)
        {
            // Only plan tags react, and tapping the plan that is already selected does nothing, so
            // the web view is not rebuilt.
            if (e.Key == "plan" && selectedPlan != (Plan)e.Obj)
            {
                lcRowDefinition.Height = new Microsoft.Maui.GridLength(200);
                selectedPlan = (Plan)e.Obj;
                var selectedPlanPath = FileSystem.AppDataDirectory + "/AlbelioCache/" + selectedPlan.ServiceLocationNumber + "/plans/" + selectedPlan.Path;
                Console.WriteLine(selectedPlanPath);
                var imageSize = DependencyService.Get<IImageSizeCalculator>().GetRealImageSize(selectedPlanPath);
                // Ratio of page width to real image width, for example 400 / 800 = 0.5. An image
                // width of 0 falls back to the page width, giving 1.
                var zoomLevel = (float)this.Width / (imageSize.Width == 0 ? (float)this.Width : imageSize.Width);
                // With a preferred state, only markers in that state are listed; otherwise the
                // repository's not-state query is used.
                if (PreferredMarkerState.HasValue)
                {
                    markers = MarkerRepository.FindViewModelsByPlanAndState(selectedPlan.Id, PreferredMarkerState.Value);
                } else
                {
                    markers = MarkerRepository.FindViewModelsByPlanAndNotState(selectedPlan.Id);
                }
                // Colours are set before serialising, so the JSON handed to the page already
                // carries each marker's state colour.
                markers.ForEach(x => x.Color = MarkerHelper.HexColorByState(x.MarkerState));
                var templatePath = FileSystem.AppDataDirectory + "/AlbelioCache/Content/planviewer.html";
                var markersJson = JsonConvert.SerializeObject(markers, Formatting.Indented);
                var templateString = File.ReadAllText(templatePath);

                // On iOS the viewport starts at the computed zoom, never below 0.25. It is
                // formatted with one decimal, for example 0.5 becomes "0.5" and 1 becomes "1.0".
                // Commas from comma-decimal cultures are swapped for dots so the HTML reads a
                // valid number.
                if (DeviceInfo.Platform.ToString() == "iOS")
                {
                    float min = 0.25f;
                    if (zoomLevel > min)
                    {
                        min = zoomLevel;
                    }
                    templateString = templateString.Replace("initial-scale=1", "initial-scale=" + min.ToString("0.0").Replace(",", "."));
                }
                // The plan is inlined as a base64 data URI, so the HTML needs no file access to
                // show the image.
                var bytes = File.ReadAllBytes(selectedPlanPath);
                var base64 = Convert.ToBase64String(bytes);
                selectedPlanPath = "data:image/jpeg;base64, " + base64;
                // The ##DATA## placeholder is replaced by script assignments that give the
                // template the image, both the plan's stored size and the file's real size, and
                // the marker list.
                templateString = templateString.Replace("##DATA##", @$"
                                imagePath='{selectedPlanPath}';
                                originalHeight={selectedPlan.Height};
                                originalWidth={selectedPlan.Width};
                                imageHeight={imageSize.Height};
                                imageWidth={imageSize.Width};
                                data = {markersJson};");

                // Android gets an absolute base URL, while other platforms use "/".
                var baseUrl = (DeviceInfo.Platform == DevicePlatform.Android) ? "https://planviewer.example/" : "/";

                HtmlWebViewSource _htmlWebViewSource = new()
                {
                    BaseUrl = baseUrl,
                    Html = templateString
                };

                this.planWebView.Source = _htmlWebViewSource;
            }
        }

        private async void cancelPressed(object sender, EventArgs e)
        {
            await Navigation.PopModalAsync();
        }

        /// <summary>
        /// The plan page signals a tap by navigating to a URL whose last segment is key=value. For
        /// example, ".../multiple_transits=A_B" gives key "multiple_transits" and codes A and B.
        /// Any URL containing "_transit" is cancelled so the web view stays on the plan.
        /// </summary>
        private void planWebView_Navigating(object sender, WebNavigatingEventArgs e)
        {
            if (e.Url.Contains("_transit"))
            {
                var parameters = e.Url.Split("/").Last().Split('=');
                var key = parameters[0];
                switch (key)
                {
                    case "single_transit":
                        showDialog(new string[] { parameters[1] });
                        break;
                    case "multiple_transits":
                        showDialog(parameters[1].Split('_'));
                        break;
                }
                e.Cancel = true;
            }
        }

        private ShowMarkersPage showMarkersPage = null;

        private async void showDialog(string[] codes)
        {
            // While a list page is open, further taps are ignored until its Disappearing handler
            // clears the field.
            if (showMarkersPage != null)
            {
                return;
            }
            if (codes.Length == 1)
            {
                var result = await Application.Current.MainPage.DisplayAlert($"{AlbelioTranslations.AppResources.Transit} {codes[0]}", AlbelioTranslations.AppResources.UseCurrentMarkerQuestion, AlbelioTranslations.AppResources.Ok, AlbelioTranslations.AppResources.Cancel);
                if (result)
                {
                    // Searches the markers loaded for the current plan by transit code.
                    var marker = markers.Find(x => x.TransitCode.Equals(codes[0]));
                    MarkerSelected?.Invoke(this, marker);
                }
            }
            else if (codes.Length > 1)
            {
                // The field is assigned before any await, so taps during the downloads below are
                // already blocked.
                showMarkersPage = new ShowMarkersPage();
                showMarkersPage.Markers = new List<ExtendedMarkerViewModel>();
                var markersToAdd = markers.FindAll(x => codes.Contains(x.TransitCode));
                foreach (var marker in markersToAdd)
                {
                    var vm = MapperInstance.Instance.Mapper.Map<ExtendedMarkerViewModel>(marker);
                    // Markers sharing a transit code appear once; later duplicates are skipped.
                    // Markers without a transit definition for this location are left out.
                    if (showMarkersPage.Markers.Find(x => x.TransitCode == vm.TransitCode) == null)
                    {
                        var marker_def = TransitRepository.FindDefByCodeAndLocation(marker.TransitCode, ServiceLocationNumber);
                        if (marker_def != null)
                        {
                            vm.Room = marker_def.Room;
                            vm.Floor = marker_def.Floor;
                            vm.Reference = marker_def.Reference;
                            vm.TransitStatus = marker_def.Status;
                            // Takes the file of the most recently created picture for the transit,
                            // if one exists.
                            var transitPhotoFile = TransitPictureRepository.FindDefByTransit(marker_def.Code).OrderBy(x => x.Creation_Date).LastOrDefault()?.File;
                            if (!string.IsNullOrWhiteSpace(transitPhotoFile))
                            {
                                var defFolderLocation = FileSystem.AppDataDirectory + "/AlbelioCache/" + ServiceLocationNumber;
                                vm.Image = Path.Combine(defFolderLocation, transitPhotoFile);
                                // A photo missing from the local cache is downloaded into the
                                // location folder, so the list can show it from vm.Image.
                                if (!File.Exists(vm.Image))
                                {
                                    await DownloadService.GetNavFile($"/ServiceLocaties/{ServiceLocationNumber}/Sparingen/" + transitPhotoFile, defFolderLocation, false);
                                };
                            }
                            showMarkersPage.Markers.Add(vm);
                        }
                    }
                }
                // The field is cleared whenever closing is allowed, with or without a chosen
                // marker, so later taps work again. The handler is attached before the push so it
                // covers the first close. It reads its own page: a photo opened over the list after
                // Open without a choice already clears the field while the list stays open.
                var markersPage = showMarkersPage;
                markersPage.Disappearing += (object e, EventArgs k) =>
                {
                    if (markersPage.CanClose)
                    {
                        if (markersPage.SelectedMarker != null)
                        {
                            MarkerSelected.Invoke(this, markersPage.SelectedMarker);
                        }
                        showMarkersPage = null;
                    }
                };
                await Navigation.PushModalAsync(markersPage);
            }
        }
    }
}
