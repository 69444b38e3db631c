/*
 * Sets up the dashboard page, which shows four tab views and checks for a newer app version. All
 * four views go into the same grid cell, and each is registered with the tab bar together with its
 * label. The hardware back button is swallowed. Each time the page appears, a background task
 * compares a stored remote version with the running version. If the stored one is higher, it asks
 * on the main thread whether to open a download link.
 */
using Microsoft.Maui.Storage;
using Albelio.Solrimex.Mobile.Api;
using Albelio.Solrimex.Mobile.Controls;
using Albelio.Solrimex.Mobile.Models;
using Albelio.Solrimex.Mobile.Repositories;
using Albelio.Solrimex.MobileMaui;
using System;
using System.Threading.Tasks;
using Albelio.Solrimex.Mobile.Views.Dashboard;
using AlbelioTranslations;

namespace Albelio.Solrimex.Mobile.Pages;

public partial class DashboardPage : ContentPage
{
    private bool synced;

    private readonly OpenWorksheetsTabView openWorkSheetTab = new OpenWorksheetsTabView();
    private readonly ProjectsTabView projectTabView = new ProjectsTabView();
    private readonly SendWorksheetsTabView sendWorkSheetTab = new SendWorksheetsTabView();
    private readonly MyHoursTabView myHoursTabView = new MyHoursTabView();

    public DashboardPage()
    {
        // This must run first, because the grid and albelioTabBar named in the XAML are only
        // assigned inside InitializeComponent.
        InitializeComponent();

        // All four views sit in column 0, row 2, so they overlap. Only the Active view starts
        // visible and the other three start hidden.
        openWorkSheetTab.IsVisible = true;
        Grid.SetColumn(openWorkSheetTab, 0);
        Grid.SetRow(openWorkSheetTab, 2);
        grid.Children.Add(openWorkSheetTab);

        projectTabView.IsVisible = false;
        Grid.SetColumn(projectTabView, 0);
        Grid.SetRow(projectTabView, 2);
        grid.Children.Add(projectTabView);

        sendWorkSheetTab.IsVisible = false;
        Grid.SetColumn(sendWorkSheetTab, 0);
        Grid.SetRow(sendWorkSheetTab, 2);
        grid.Children.Add(sendWorkSheetTab);

        myHoursTabView.IsVisible = false;
        Grid.SetColumn(myHoursTabView, 0);
        Grid.SetRow(myHoursTabView, 2);
        grid.Children.Add(myHoursTabView);
        
        // The tab bar gets each translated label paired with its view, and the tabs keep the order
        // in which they are added here.
        albelioTabBar.AddTab(new AlbelioTab { Text = AppResources.Active, View = openWorkSheetTab });
        albelioTabBar.AddTab(new AlbelioTab { Text = AppResources.Projects, View = projectTabView });
        albelioTabBar.AddTab(new AlbelioTab { Text = AppResources.Sent, View = sendWorkSheetTab });
        albelioTabBar.AddTab(new AlbelioTab { Text = AppResources.Hours, View = myHoursTabView });
    }

    /// <summary>
    /// Returning true marks the back press as handled, so it does not navigate away from this page.
    /// </summary>
    protected override bool OnBackButtonPressed()
    {
        return true;
    }

    protected override void OnAppearing()
    {
        albelioTabBar.OnAppearing();

        // Check for update
        Task.Run(() =>
        {
            // No prompt appears unless some other code has already stored "LastAppVersion".
            if (Preferences.ContainsKey("LastAppVersion"))
            {
                var lastRemoteVersion = Preferences.Get("LastAppVersion", "");
                // Versions are compared as decimals with "." as the decimal point whatever the
                // phone's language, so the stored value and ServiceSettings.Version must parse
                // that way. For example, "1.10" reads as 1.1 and so counts as lower than "1.9". A
                // value that does not parse throws inside this background task.
                if (decimal.Parse(lastRemoteVersion, System.Globalization.CultureInfo.InvariantCulture) > decimal.Parse(ServiceSettings.Version, System.Globalization.CultureInfo.InvariantCulture))
                {
                    // The dialog has to be marshalled to the main thread, because this code runs
                    // on a thread-pool thread started by Task.Run.
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        // DisplayAlert returns true for Yes. The message text gets both versions
                        // filled into its {NewVersion} and {CurrentVersion} placeholders.
                        if (await Application.Current.MainPage.DisplayAlert(AppResources.DownloadNewVersionQuestion, AppResources.NewVersionAvailable.Replace("{NewVersion}", lastRemoteVersion).Replace("{CurrentVersion}", ServiceSettings.Version), AppResources.Yes, AppResources.Later))
                        {
                            // Which download link opens depends on the current customer, and the
                            // TryOpenAsync call is not awaited.
                            if (App.CurrentCustomer == Generic.AppCustomer.Albelio)
                            {
                                Microsoft.Maui.ApplicationModel.Launcher.Default.TryOpenAsync(new Uri("https://app-download.example"));
                            }
                            else
                            {
                                Microsoft.Maui.ApplicationModel.Launcher.Default.TryOpenAsync(new Uri("https://customer-download.example"));
                            }
                        }
                        else
                        {
                            // Choosing Later overwrites the stored version with the running one,
                            // so the comparison fails on later appearances until a higher value is
                            // stored again.
                            Preferences.Set("LastAppVersion", ServiceSettings.Version);
                        }
                    });
                }
            }
        });
    }
}
