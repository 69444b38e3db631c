/*
 * Lists the locally stored inspection lines and lets the user add one, remove the selected one, or
 * ask for them to be sent. Adding starts with finding a transit definition. The user can scan a
 * code, type a code, type its last part, type a transit number, or pick a marker on a plan. Every
 * route ends in createNewInspection, which fills a TransitDefViewModel from the repositories and
 * pushes a NewInspectionPage. When a scanned or typed code has no local match, loadRemoteTransits
 * fetches the definition on a background task, merges it into the local database and searches
 * again. The newInspectionPage and scanPage fields stop a second page of the same kind from
 * opening while one is shown.
 */
using System;
using System.Collections.Generic;
using AlbelioTranslations;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using Albelio.Solrimex.Api;
using Albelio.Solrimex.Mobile.Api;
using Albelio.Solrimex.Mobile.Common;
using Albelio.Solrimex.Mobile.Controls;
using Albelio.Solrimex.Mobile.Models;
using Albelio.Solrimex.Mobile.DB;
using Albelio.Solrimex.Mobile.Helpers;
using Albelio.Solrimex.Mobile.Pages;
using Albelio.Solrimex.Mobile.Pages.LocationComponents;
using Albelio.Solrimex.Mobile.Repositories;
using Albelio.Solrimex.Mobile.Services;
using Albelio.Solrimex.Mobile.ViewModels;
using Albelio.Solrimex.MobileMaui.Pages;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;

namespace Albelio.Solrimex.Mobile.Views.Inspections
{
    public partial class InspectionsTabView : ContentView, IAlbelioTabPage
    {
        /// <summary>
        /// Holds the list loaded by the last OnAppearing call. send_Pressed reads it to decide
        /// whether there is anything to send, and it stays null until OnAppearing first runs.
        /// </summary>
        private List<InspectionLine> inspections = null;
        /// <summary>
        /// Non-null while a new-inspection page is open, so Handle_Pressed ignores presses until
        /// that page's Disappearing handler clears it.
        /// </summary>
        private NewInspectionPage newInspectionPage = null;
        /// <summary>
        /// Non-null while the scanner is shown, so pressing Scan again does not create a second
        /// scanner.
        /// </summary>
        private ZXingScannerPage scanPage = null;
        private AlbelioQROverlay overlay = null;

        public InspectionsTabView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Reloads every inspection line from the repository and rebinds the list, so removals and
        /// additions made elsewhere show up; removePressed calls it again after deleting.
        /// </summary>
        public void OnAppearing()
        {
            inspections = InspectionLineRepository.All();
            inspectionsListView.ItemsSource = inspections;
        }

        /// <summary>
        /// Offers five ways to add an inspection and hands the choice to the matching search
        /// method; dismissing the sheet or choosing Cancel does nothing.
        /// </summary>
        private async void Handle_Pressed(object sender, EventArgs e)
        {
            if (newInspectionPage == null)
            {
                var action = await Application.Current.MainPage.DisplayActionSheet(AppResources.AddVia, AppResources.Cancel, null, new string[]
        {
            AppResources.ScanCode,
            AppResources.EnterCode,
            AppResources.LastResultOfCode,
            AppResources.TransitNumber,

            AppResources.EnterOnMap
        });
                // The chosen text is compared with the resource strings, so each option runs
                // exactly one search method.
                if (!string.IsNullOrEmpty(action) && action != AppResources.Cancel)
                {
                    if (action == AppResources.ScanCode)
                    {
                        searchByQRCode();

                    }

                    if (action == AppResources.EnterCode)
                    {
                        searchByManualCode();
                    }

                    if (action == AppResources.LastResultOfCode)
                    {
                        searchByLastPart();
                    }

                    if (action == AppResources.TransitNumber)
                    {
                        searchByReference();
                    }

                    if (action == AppResources.EnterOnMap)
                    {
                        searchOnPlan();
                    }
                }
            }
        }


        /// <summary>
        /// Asks for a service location, opens the marker finder for it, and turns the chosen marker
        /// into a new inspection for the transit found by the marker's code within that location.
        /// </summary>
        private async void searchOnPlan()
        {
            string serviceLocationNumber = "";
            var sn = LocationComponentRepository.FindUniqueSLNumber();

            // If no location component carries a service location number, the method returns
            // without any message.
            if (sn.Count == 0)
            {
                return;
            }

            // With one number the choice is skipped; with several the user picks one from a sheet.
            if (sn.Count == 1)
            {
                serviceLocationNumber = sn[0];
            }
            else
            {
                //first find names of service locations:

                List<ServiceLocation> locations = new List<ServiceLocation>();

                locations = ServiceLocationRepository.All();

                var sl = new List<string>();

                foreach (var locationid in sn)
                {
                    // Each sheet label shows the number with the location description when one is
                    // known, for example "SL01 - Main depot", and just "SL01" otherwise.
                    var item = locations.Find(x => x.No == locationid);

                    if (item != null)
                    {
                        sl.Add(locationid + " - " + item.Description);
                    }
                    else
                    {
                        sl.Add(locationid);
                    }
                }

                var action = await Application.Current.MainPage.DisplayActionSheet(AppResources.AddVia, AppResources.Cancel, null, sl.ToArray());


                // If the user cancels here, serviceLocationNumber stays empty and the marker
                // finder still opens with that empty number.
                if (!string.IsNullOrEmpty(action) && action != AppResources.Cancel)
                {
                    // Labels are built as "number - description" in the order of sn, so the number
                    // is taken from the position of the chosen label; a number that itself
                    // contains '-' stays whole.
                    serviceLocationNumber = sn[sl.IndexOf(action)];
                }
            }

            var markerFindPage = new MarkerFinderWebPage();

            markerFindPage.ServiceLocationNumber = serviceLocationNumber;

            // The marker page is closed without animation before the lookup, and the marker itself
            // is passed on so createNewInspection does not look it up again by code.
            markerFindPage.MarkerSelected += async (sender, e) =>
            {
                await markerFindPage.Navigation.PopModalAsync(false);

                //search existing transit:
                var transit = TransitRepository.FindDefByCodeAndLocation(e.TransitCode, serviceLocationNumber);

                if (transit != null)
                {
                    createNewInspection(transit, e);
                }
                else
                {
                    await Application.Current.MainPage.DisplayAlert(AppResources.Transit, AppResources.TransitNotFound, AppResources.Ok);
                }
            };
            await this.Navigation.PushModalAsync(markerFindPage);

        }

        /// <summary>
        /// Asks for confirmation and then only publishes the "sync_inspections_pressed" message
        /// with this view as sender; no sending happens in this class.
        /// </summary>
        private async void send_Pressed(object sender, EventArgs e)
        {
            // A list that is null because OnAppearing has not run yet is treated the same as an
            // empty one.
            if (inspections != null && inspections.Count > 0)
            {
                var confirmed = await Application.Current.MainPage.DisplayAlert(AppResources.AreYouSure, AppResources.SendInspectionsQuestion, AppResources.Yes, AppResources.No);
                if (confirmed)
                {
                    MessagingCenter.Send<ContentView>(this, "sync_inspections_pressed");
                }
            }
            else
            {
                await Application.Current.MainPage.DisplayAlert(AppResources.Inspections, AppResources.NoInspections, AppResources.Ok);
            }
        }

        /// <summary>
        /// Deletes the selected inspection line after confirmation. With nothing selected the press
        /// is ignored without a message.
        /// </summary>
        private async void removePressed(object sender, EventArgs e)
        {
            if (inspectionsListView.SelectedItem != null)
            {
                var confirmed = await Application.Current.MainPage.DisplayAlert(AppResources.AreYouSure, AppResources.RemoveInspectionQuestion, AppResources.Yes, AppResources.No);
                if (confirmed)
                {
                    // The cast relies on the list being bound to InspectionLine items in
                    // OnAppearing.
                    InspectionLineRepository.Remove(((InspectionLine)(inspectionsListView.SelectedItem)));
                    OnAppearing();
                }
            }
        }

        /// <summary>
        /// Builds the view model from the transit definition: its units and pictures are looked up
        /// by transit Code. The marker is the one passed in, or otherwise the one stored for that
        /// code. Storing the page in the field blocks Handle_Pressed until the page disappears.
        /// </summary>
        private async void createNewInspection(TransitDef transitDef, Marker marker = null)
        {

            newInspectionPage = new NewInspectionPage();
            newInspectionPage.TransitDefViewModel = new TransitDefViewModel();
            newInspectionPage.TransitDefViewModel.Transit = transitDef;
            newInspectionPage.TransitDefViewModel.UnitsDef = UnitRepository.FindDefByTransit(transitDef.Code);
            newInspectionPage.TransitDefViewModel.Pictures = TransitPictureRepository.FindDefByTransit(transitDef.Code);
            newInspectionPage.InspectionLine = new InspectionLine();
            if (marker == null)
            {
                newInspectionPage.TransitDefViewModel.Marker = MarkerRepository.FindByCode(transitDef.Code);
            }
            else
            {
                newInspectionPage.TransitDefViewModel.Marker = marker;
            }
            // Clearing the field when the page disappears lets the add button work again.
            newInspectionPage.Disappearing += (e, k) =>
            {
                newInspectionPage = null;
            };

            await this.Navigation.PushAsync(newInspectionPage);
        }




        /// <summary>
        /// Opens the scanner as a modal page, but only if none is open; the first result decides
        /// between a local match, a choice of location, or a remote lookup.
        /// </summary>
        private void searchByQRCode()
        {
            if (scanPage == null)
            {
                scanPage = new ZXingScannerPage();
                // The flag belongs to this scanner instance, so a new scanner created later starts
                // unhandled again.
                var handled = false;
                scanPage.OnScanResult += (sender, result) =>
                {
                    // Results are handled through the Dispatcher, so the navigation and the alerts
                    // run on the UI thread.
                    Dispatcher.Dispatch(() =>
                    {
                        // Only the first result of this scanner page is used.
                        if (handled)
                        {
                            return;
                        }
                        handled = true;
                        // The pop is not awaited, so the lookup below runs while the scanner is
                        // closing.
                        Navigation.PopModalAsync();

                        var qrCode = QRHelper.Strip(result.Text);

                        // One match opens the inspection at once. Several matches mean the same
                        // code exists at several locations, so the user picks one. No match goes
                        // to the server.
                        var transits = TransitRepository.FindDefByCode(qrCode);
                        if (transits.Count > 0)
                        {
                            if (transits.Count == 1)
                            {
                                createNewInspection(transits[0]);
                            }
                            else
                            {
                                chooseLocation(transits);
                            }
                        }
                        else
                        {
                            loadRemoteTransits(qrCode);
                        }

                    });
                };

                // Clearing the field when the scanner disappears allows the next Scan press to
                // open a fresh scanner.
                scanPage.Disappearing += (sender, e) =>
                {
                    scanPage = null;
                };

                Navigation.PushModalAsync(scanPage);
            }
        }

        /// <summary>
        /// Looks up a code on the server when it is not stored locally. When connected, it stores
        /// the results and continues the add flow. When offline, it offers to queue the code for
        /// download.
        /// </summary>
        private void loadRemoteTransits(string qrCode)
        {
            // The connectivity check and network call run off the UI thread. All UI work is sent
            // back through BeginInvokeOnMainThread.
            Task.Run(async () =>
            {
                if (await ApiClient.IsConnectionAvailable())
                {
                    List<ApiTransitDefFull> remoteTransits = await TransitService.FindDefByCode(qrCode);
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        // A null or empty server answer ends with the same not-found alert as a
                        // missing local transit.
                        if (remoteTransits == null || remoteTransits.Count == 0)
                        {
                            Application.Current.MainPage.DisplayAlert(AppResources.Transit, AppResources.TransitNotFound, AppResources.Ok);
                        }
                        else
                        {

                            //merge all: 

                            var transits = MapperInstance.Instance.Mapper.Map<List<TransitDef>>(remoteTransits.Select(x => x.Transit));
                            // The mapped transits, and below each transit's units and pictures,
                            // are merged into the local database by passing the property name
                            // "Key" to DBModelMerger.
                            DBModelMerger<TransitDef>.Merge(transits, "Key");

                            foreach (var rt in remoteTransits)
                            {
                                var units = MapperInstance.Instance.Mapper.Map<List<UnitDef>>(rt.UnitsDefs);
                                DBModelMerger<UnitDef>.Merge(units, "Key");

                                var pics = MapperInstance.Instance.Mapper.Map<List<TransitPicture>>(rt.Pictures);
                                DBModelMerger<TransitPicture>.Merge(pics, "Key");

                            }

                            // The transits are read back from the local store after the merge, so
                            // the inspection uses the stored rows. Any count other than one,
                            // including zero, goes to chooseLocation.
                            var localTransits = TransitRepository.FindDefByCode(qrCode);
                            if (localTransits.Count == 1)
                            {
                                createNewInspection(localTransits[0]);

                            } else
                            {
                                chooseLocation(localTransits);
                            }
                            
                        }
                    });
                }
                else
                {
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        if (await Application.Current.MainPage.DisplayAlert(AppResources.Transit, AppResources.TransitNotFoundAndInQueueQuestion, AppResources.Yes, AppResources.No))
                        {
                            TransitQueueRepository.Add(new TransitDownloadqueue()
                            {
                                TransitCode = qrCode,
                                QueueStatus = QueueStatus.ToDownload
                            });
                        }
                    });
                }
            });
        }

        /// <summary>
        /// Lets the user choose among transits that share a code, by location. It shows one label
        /// per distinct location code and opens an inspection for the first transit at the chosen
        /// location.
        /// </summary>
        private async void chooseLocation(List<TransitDef> transits)
        {
            //get locations:
            var loc = transits.Select(x => x.Location_code).Distinct();

            List<ServiceLocation> locations = new List<ServiceLocation>();
            locations = ServiceLocationRepository.All();
            //find location names for selection:
            var sl = new List<string>();
            foreach (var locationid in loc)
            {
                var item = locations.Find(x => x.No == locationid);
                if (item != null)
                {
                    sl.Add(locationid + " - " + item.Description);
                }
                else
                {
                    sl.Add(locationid);
                }
            }

            var action = await Application.Current.MainPage.DisplayActionSheet(AppResources.AddVia, AppResources.Cancel, null, sl.ToArray());

            if (!string.IsNullOrEmpty(action) && action != AppResources.Cancel)
            {
                //parse action
                // As in searchOnPlan, the labels follow the order of the location numbers, so the
                // number is taken from the position of the chosen label.
                action = loc.ElementAt(sl.IndexOf(action));

                //find transit with location id = action:
                var transit = transits.FindAll(x => x.Location_code == action).FirstOrDefault();
                createNewInspection(transit);
            }
        }
        /// <summary>
        /// Works like the scan route but uses the typed text as it stands, without QRHelper.Strip.
        /// A cancelled or blank prompt does nothing.
        /// </summary>
        private async void searchByManualCode()
        {

            string result = await Application.Current.MainPage.DisplayPromptAsync(AppResources.EnterCode, AppResources.EnterCode, "OK", "Cancel", null, -1, null, "");

            if (!string.IsNullOrWhiteSpace(result))
            {
                var qrCode = result;

                var transits = TransitRepository.FindDefByCode(qrCode);
                if (transits.Count > 0)
                {
                    if (transits.Count == 1)
                    {
                        createNewInspection(transits[0]);
                    }
                    else
                    {
                        chooseLocation(transits);
                    }

                }
                else
                {
                    loadRemoteTransits(qrCode);
                }

            }
        }

        /// <summary>
        /// Finds transits whose code ends with the typed text. Unlike the full-code routes, a miss
        /// shows an alert and does not ask the server.
        /// </summary>
        private async void searchByLastPart()
        {

            string result = await Application.Current.MainPage.DisplayPromptAsync(AppResources.EnterCode, AppResources.EnterCode, "OK", "Cancel", null, -1, null, "");

            if (!string.IsNullOrWhiteSpace(result))
            {
                var transits = TransitRepository.FindDefByCodeLastPart(result);
                if (transits.Count > 0)
                {
                    if (transits.Count == 1)
                    {
                        createNewInspection(transits[0]);
                    }
                    else
                    {
                        // Several matches may share one location, so they are grouped per location
                        // on a SelectTransitPage instead of the location sheet used by
                        // chooseLocation.
                        List<ServiceLocation> locations = ServiceLocationRepository.All();


                        var groupedTransits = new List<GroupedTransits>();

                        foreach (var location in transits.GroupBy(x => x.Location_code))
                        {
                            var location_key = location.Key;

                            var serviceLocation = locations.Find(x => x.No == location_key);
                            GroupedTransits gt = new GroupedTransits();
                            gt.AddRange(location.ToList());
                            // The group header joins number and description with a space, for
                            // example "SL01 Main depot", or just "SL01" when the location is not
                            // stored.
                            gt.Location = location.Key + (serviceLocation != null ? " " + serviceLocation.Description : "");
                            groupedTransits.Add(gt);
                        }

                        var selectTransitPage = new SelectTransitPage();
                        selectTransitPage.GroupedTransits = groupedTransits;

                        // The inspection is created only if the user picked a transit before the
                        // page closed; closing it without a pick does nothing.
                        selectTransitPage.Disappearing += (sender, e) =>
                        {
                            if (selectTransitPage.SelectedTransit != null)
                            {
                                createNewInspection(selectTransitPage.SelectedTransit);
                                selectTransitPage = null;
                            }
                        };
                        await this.Navigation.PushModalAsync(selectTransitPage);
                    }

                }
                else
                {
                    await Application.Current.MainPage.DisplayAlert(AppResources.NoTransits, AppResources.NoTransits, AppResources.Ok);
                }


            }
        }

        /// <summary>
        /// Finds transits by their transit number, entered with a numeric keyboard. Matches are
        /// grouped by location the same way as the last-part search.
        /// </summary>
        private async void searchByReference()
        {

            string result = await Application.Current.MainPage.DisplayPromptAsync(AppResources.EnterTransitNumber, AppResources.EnterTransitNumber, "OK", "Cancel", null, -1, Keyboard.Numeric, "");

            if (!string.IsNullOrWhiteSpace(result))
            {
                var transits = TransitRepository.FindDefByReference(result);
                // A null result shows the transit-not-found alert, while an empty list shows the
                // no-transits alert.
                if (transits != null)
                {
                    if (transits.Count > 0)
                    {
                        if (transits.Count == 1)
                        {
                            createNewInspection(transits[0]);
                        }
                        else
                        {
                            List<ServiceLocation> locations = ServiceLocationRepository.All();

                            var groupedTransits = new List<GroupedTransits>();

                            foreach (var location in transits.GroupBy(x => x.Location_code))
                            {

                                var location_key = location.Key;

                                var serviceLocation = locations.Find(x => x.No == location_key);
                                GroupedTransits gt = new GroupedTransits();
                                gt.AddRange(location.ToList());
                                gt.Location = location.Key + (serviceLocation != null ? " " + serviceLocation.Description : "");
                                groupedTransits.Add(gt);
                            }

                            var selectTransitPage = new SelectTransitPage();
                            selectTransitPage.GroupedTransits = groupedTransits;

                            selectTransitPage.Disappearing += (sender, e) =>
                            {
                                if (selectTransitPage.SelectedTransit != null)
                                {
                                    createNewInspection(selectTransitPage.SelectedTransit);
                                    selectTransitPage = null;
                                }
                            };
                            await this.Navigation.PushModalAsync(selectTransitPage);
                        }

                    }
                    else
                    {
                        await Application.Current.MainPage.DisplayAlert(AppResources.NoTransits, AppResources.NoTransits, AppResources.Ok);
                    }
                }
                else
                {
                    await Application.Current.MainPage.DisplayAlert(AppResources.Transit, AppResources.TransitNotFound, AppResources.Ok);
                }
            }
        }
    }
}
