/*
 * Runs the work orders part of the app, which opens on a work orders dashboard and registers no
 * message handlers. Pressing sync reloads the dashboard's agenda, but only while the dashboard is
 * the page on top.
 */
using Albelio.Solrimex.Api;
using Albelio.Solrimex.Mobile.Pages.PoC;
using Albelio.Solrimex.Mobile.Pages.Survey;
using Albelio.Solrimex.Mobile.Pages.Workorders;
using Albelio.Solrimex.MobileMaui;
using Microsoft.Maui.Controls;
using System.Threading.Tasks;

namespace Albelio.Solrimex.Mobile.Generic
{
    public class WorkOrdersEnvironment : EnvironmentHandler
    {
        private Page mainPage = null;
        private Albelio.Solrimex.MobileMaui.App app;
        private WorkOrdersDashboardPage workOrdersPage;

        public WorkOrdersEnvironment(Albelio.Solrimex.MobileMaui.App app) : base(app)
        {
            this.app = app;
            EnvironmentName = "Werkorders";
        }
        public override void OnStart()
        {
            this.subscribe();
        }
        public override void OnResume()
        {
            this.subscribe();
        }

        private void subscribe()
        {
        }

        public override void OnSleep()
        {
        }

        /// <summary>
        /// The dashboard is kept in workOrdersPage so that OnSyncPressed can reload it later.
        /// </summary>
        public override Page GetInitialPage()
        {
            if (mainPage == null)
            {
                workOrdersPage = new WorkOrdersDashboardPage();
                mainPage = new NavigationPage(workOrdersPage);
            }

            return mainPage;
        }

        public override void OnSyncPressed()
        {
            // A stack count of 1 means only the dashboard is shown; if any page has been opened on
            // top, sync does nothing. mainPage must already be set by GetInitialPage, and the
            // reload runs on a background thread.
            if (this.mainPage.Navigation.NavigationStack.Count == 1)
            {
                // refresh list
                Task.Run(() =>
                {
                    this.workOrdersPage.LoadAgenda();
                });
            }
        }
    }

}
