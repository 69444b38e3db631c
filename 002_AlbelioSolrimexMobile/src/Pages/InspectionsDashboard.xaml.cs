using Albelio.Solrimex.Mobile.Common;
using Albelio.Solrimex.MobileMaui;
using AlbelioTranslations;
using Microsoft.Maui.Networking;
using Albelio.Solrimex.Mobile.Controls;
using Albelio.Solrimex.Mobile.Services;
using Albelio.Solrimex.Mobile.Views.Inspections;
using Microsoft.Extensions.Logging;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Layouts;
using Newtonsoft.Json;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using static System.Collections.Specialized.BitVector32;
using Microsoft.Maui.Storage;
#if ANDROID
using Android.Hardware;
using Android.Hardware.Lights;
using Android.OS;
using Android.Util;
#endif

namespace Albelio.Solrimex.Mobile.Pages
{
    public partial class InspectionsDashboard : ContentPage
    {
        InspectionsTabView inspectionsTabView = new InspectionsTabView();
        LocationsTabView locationsTabView = new LocationsTabView();
        QueueTabView queueTabView = new QueueTabView();
        public InspectionsDashboard()
        {
            InitializeComponent();
            // Füge Tab-Views hier ins Grid ein
            inspectionsTabView.IsVisible = true;
            Grid.SetRow(inspectionsTabView, 2);
            Grid.SetColumn(inspectionsTabView, 0);
            grid.Children.Add(inspectionsTabView);

            locationsTabView.LocationSyncCommand = "sync_location_button_pressed";
            locationsTabView.IsVisible = false;
            Grid.SetRow(locationsTabView, 2);
            Grid.SetColumn(locationsTabView, 0);
            grid.Children.Add(locationsTabView);

            queueTabView.IsVisible = false;
            Grid.SetRow(queueTabView, 2);
            Grid.SetColumn(queueTabView, 0);
            grid.Children.Add(queueTabView);
            // Tab-Bar-Tabs programmatisch anlegen
            albelioTabBar.AddTab(new AlbelioTab
            {
                Text = AppResources.Inspections,
                View = inspectionsTabView,
            });
            albelioTabBar.AddTab(new AlbelioTab
            {
                Text = AppResources.Locations,
                View = locationsTabView,
            });
            albelioTabBar.AddTab(new AlbelioTab
            {
                Text = AppResources.Queue,
                View = queueTabView,
            });
        }

         

        protected override void OnAppearing()
        {
            albelioTabBar.OnAppearing();
        }
        protected override bool OnBackButtonPressed()
        {
            
            // Blockiert Zurück
            // Das ist für die hardwareseitige Zurück-Taste Android
            return true; // true blockiert, false erlaubt System-Back
        }
        
    }
}
