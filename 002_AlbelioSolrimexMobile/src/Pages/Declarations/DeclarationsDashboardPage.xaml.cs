/*
 * Sets up a page with two tabs: the current declaration and the history of sent declarations. Each
 * view is created visible, placed in the page's grid and registered with the tab bar as that tab's
 * content. The tab bar is told when the page appears, and the back button is swallowed.
 */
using Albelio.Solrimex.Mobile.Controls;
using Albelio.Solrimex.Mobile.Views.Declarations;
using System.Text.Json;
using AlbelioTranslations;

namespace Albelio.Solrimex.Mobile.Pages.Declarations
{
    public partial class DeclarationsDashboardPage : ContentPage
    {
        private OpenDeclarationView openDeclarationView;
        private SendDeclarationsView sendDeclarationsView;

        public DeclarationsDashboardPage()
        {
            InitializeComponent();


            openDeclarationView = new OpenDeclarationView();
            this.openDeclarationView.IsVisible = true;

            // Both views go to row 2, column 0, so they overlap in the same grid cell.
            Grid.SetRow(this.openDeclarationView, 2);
            Grid.SetColumn(this.openDeclarationView, 0);
            this.grid.Children.Add(this.openDeclarationView);
            this.albelioTabBar.AddTab(new AlbelioTab
                {
                    Text = "Huidige declaratie",
                    View = this.openDeclarationView
                });



            sendDeclarationsView = new SendDeclarationsView();
            this.sendDeclarationsView.IsVisible = true;

            Grid.SetRow(this.sendDeclarationsView, 2);
            Grid.SetColumn(this.sendDeclarationsView, 0);
            this.grid.Children.Add(this.sendDeclarationsView);
            this.albelioTabBar.AddTab(new AlbelioTab
            {
                Text = AppResources.History,
                View = this.sendDeclarationsView
            });
            
        }

        protected override void OnAppearing()
        {
            // Passes the page's appearing event on to the tab bar.
            this.albelioTabBar.OnAppearing();
        }

        protected override bool OnBackButtonPressed()
        {
            // Returning true marks the back press as handled, so the hardware back button does not
            // leave this page.
            return true;
        }

    }
}
