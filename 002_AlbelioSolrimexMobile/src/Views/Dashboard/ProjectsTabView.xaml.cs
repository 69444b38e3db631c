/*
 * Fills a dashboard tab with one fixed-height item view per service order. OnAppearing loads all
 * service orders on a background task, then on the main thread adds a DashboardProjectItemView for
 * each one. The isAppearing flag blocks a new load while one is still running.
 */
using Albelio.Solrimex.Mobile.Controls;
using Albelio.Solrimex.Mobile.Models;
using Albelio.Solrimex.Mobile.Repositories;

namespace Albelio.Solrimex.Mobile.Views.Dashboard
{
    public partial class ProjectsTabView : ContentView, IAlbelioTabPage
    {
        /// <summary>
        /// Written by the background task and read in the main-thread callback queued after it.
        /// </summary>
        private List<ServiceOrder> serviceOrders;
        private bool isAppearing;

        public ProjectsTabView()
        {
            InitializeComponent();
        }

        public void OnAppearing()
        {
            // Skips while an earlier load is still running, so overlapping appearances cannot add
            // the list twice.
            if (!this.isAppearing)
            {
                this.isAppearing = true;
                // Cleared on the UI thread before loading, so the tab stays empty until the orders
                // arrive.
                this.projectsStackLayout.Children.Clear();

                Task.Run(() =>
                {
                    try
                    {
                        this.serviceOrders = ServiceOrderRepository.All();
                    }
                    catch (Exception ex)
                    {
                        System.Diagnostics.Debug.WriteLine(ex);
                        // The flag is reset on the main thread, the same thread that checks it.
                        MainThread.BeginInvokeOnMainThread(() => this.isAppearing = false);
                        return;
                    }
                    MainThread.BeginInvokeOnMainThread(() =>
                    {
                        foreach (ServiceOrder order in this.serviceOrders)
                        {
                            this.projectsStackLayout.Children.Add(new DashboardProjectItemView()
                            {
                                ServiceOrder = order,
                                HeightRequest = 200
                            });
                        }
                        // Cleared only after the views are added; if All throws, the flag is
                        // cleared above so the list can be rebuilt on the next appearance.
                        this.isAppearing = false;
                    });
                });
            }
        }
    }
}
