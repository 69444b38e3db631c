/*
 * Shows two resource order tab views, the default one and one switched to history, in the same
 * cell of the page's grid and registers each with the tab bar under a translated title. The tab
 * bar's appearing logic runs only when this page is on top, and the hardware back button is
 * swallowed.
 */
using Albelio.Solrimex.Mobile.Controls;
using Albelio.Solrimex.Mobile.Views.ResourceOrder;
using AlbelioTranslations;

namespace Albelio.Solrimex.Mobile.Pages.ResourceOrders;

public partial class ResourceOrdersDashboardPage
{
    private ResourceOrdersTabView resourceOrdersTabView = new();
    
    private ResourceOrdersTabView resourceOrdersHistoryTabView = new();

    public ResourceOrdersDashboardPage()
    {
        InitializeComponent();

        // Both views are made visible and placed at row 2, column 0, so they overlap in one cell.
        resourceOrdersTabView.IsVisible = true; 
        Grid.SetRow(resourceOrdersTabView, 2);
        Grid.SetColumn(resourceOrdersTabView, 0);
        grid.Children.Add(resourceOrdersTabView);
        
        albelioTabBar.AddTab(new AlbelioTab
        {
            Text = AppResources.Orders,
            View = resourceOrdersTabView
        });
        
        resourceOrdersHistoryTabView.IsVisible = true;
        // Only this view switches to History; the first keeps the default OrderView of
        // ResourceOrdersTabView.
        resourceOrdersHistoryTabView.OrderView = ResourceOrderViewType.History;
        Grid.SetRow(resourceOrdersHistoryTabView, 2);
        Grid.SetColumn(resourceOrdersHistoryTabView, 0);
        grid.Children.Add(resourceOrdersHistoryTabView);
        
        albelioTabBar.AddTab(new AlbelioTab
        {
            Text = AppResources.History,
            View = resourceOrdersHistoryTabView
        });
    }

    protected override void OnAppearing()
    {
        // Skips the tab bar refresh when another page is pushed above this one or a modal is open.
        if (Navigation.NavigationStack.Last() == this && Navigation.ModalStack.Count == 0)
        {
            // Only call if the current page is the top of the navigation stack and there are no modal pages
            albelioTabBar.OnAppearing();
        }
    }
    
    protected override bool OnBackButtonPressed()
    {
        // Returning true marks the press as handled, so the back button never pops this page.
        return true;
    }
}
