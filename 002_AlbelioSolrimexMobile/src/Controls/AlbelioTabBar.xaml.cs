/*
 * Builds a strip of tab buttons in tabGrid, where each tab owns a page view that is visible only
 * while that tab is selected. AddTab styles and places a tab, then wires its click to
 * setTabSelected and then to TabSelectedChanged. OnAppearing selects the first tab if none is
 * selected yet, and otherwise re-shows the selected tab's page. SelectedTab is the state shared
 * between these steps.
 */
using Microsoft.Maui.Graphics;

namespace Albelio.Solrimex.Mobile.Controls;

public partial class AlbelioTabBar : ContentView
{
    /// <summary>
    /// Raised after the selection switches, with the clicked tab passed as both sender and
    /// argument.
    /// </summary>
    public EventHandler<AlbelioTab> TabSelectedChanged;
    public AlbelioTab SelectedTab;

    public AlbelioTabBar()
    {
        InitializeComponent();
    }

    public void AddTab(AlbelioTab tab)
    {

        tab.Margin = new Thickness(0, 0, 0, 0);
        tab.CornerRadius = 0;
        // The resource is stored as OnPlatform<string>, so it is cast to that type first and then
        // converted to the current platform's string.
        tab.FontFamily = (string)(OnPlatform<string>)Application.Current.Resources["fontRegular"];
        tab.FontSize = 11;
        tab.TextColor = Color.FromHex("#337ab7");
        tab.BorderWidth = 0;
        tab.BorderColor = Color.FromHex("#f4f4f4");
        tab.BackgroundColor = Color.FromHex("#f4f4f4");
        ((Microsoft.Maui.Controls.View)tab.View).IsVisible = false;

        // On iOS every column takes an equal share of the width; on other platforms each column
        // fits its tab.
        if (DeviceInfo.Current.Platform == DevicePlatform.iOS)
        {
            tabGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        }
        else
        {
            tabGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto) });
        }

        Grid.SetRow(tab, 1);
        // The new column was just added, so Count - 1 is its index; for example, the third tab
        // goes in column 2.
        Grid.SetColumn(tab, tabGrid.ColumnDefinitions.Count - 1);
        Grid.SetColumn(tab, tabGrid.ColumnDefinitions.Count - 1);
        Grid.SetRow(tab, 1);
        tabGrid.Children.Add(tab);

        tab.Clicked += (sender, e) =>
        {

            tab.IsEnabled = false;
            this.IsEnabled = false;
            
            this.setTabSelected(tab);

            if (TabSelectedChanged != null)
            {
                TabSelectedChanged(sender as AlbelioTab, sender as AlbelioTab);
            }

            tab.IsEnabled = true;
            this.IsEnabled = true;
            
        };

    }

    private void setTabSelected(AlbelioTab tab)
    {
        // The previous tab gets its grey background back and its page is hidden before the new
        // page is shown.
        if (SelectedTab != null)
        {
            SelectedTab.BackgroundColor = Color.FromHex("#f4f4f4");
            if (SelectedTab.View != null) {
                ((Microsoft.Maui.Controls.View)SelectedTab.View).IsVisible = false;
            }
        }

        tab.BackgroundColor = Color.FromRgb(255, 255, 255);
        
        SelectedTab = tab;
        if (tab.View != null)
        {
            // The page's OnAppearing runs before the page is made visible.
            SelectedTab.View.OnAppearing();
            ((Microsoft.Maui.Controls.View)tab.View).IsVisible = true;
        }
    }

    public void OnAppearing()
    {
        // The first child of tabGrid is the first tab added.
        if (SelectedTab == null && tabGrid.Children.Count > 0)
        {
            setTabSelected((AlbelioTab)tabGrid.Children[0]);
        } else
        {
            if (SelectedTab.View != null)
            {
                SelectedTab.View.OnAppearing();
                ((Microsoft.Maui.Controls.View)SelectedTab.View).IsVisible = true;
            }
        }
    }
}
