/*
 * Runs a worksheet editing page that stacks four tab views in one grid cell and lets a custom tab
 * bar switch between them. All the tabs share one WorksheetViewModel, which must be assigned from
 * outside before the page appears. The view model is handed to the tabs only on the first
 * appearance, and that is also when a materials tab is added for order kind "R". Leaving by the
 * save button or the back button runs save, which stores worksheets that have no number yet and
 * then raises OnClosing.
 */
using Albelio.Solrimex.Api;
using Albelio.Solrimex.Mobile.Common;
using Albelio.Solrimex.Mobile.Helpers;
using Albelio.Solrimex.Mobile.ViewModels;
using AlbelioTranslations;

namespace Albelio.Solrimex.Mobile.Pages;

public partial class WorksheetPage : ContentPage
{
    /// <summary>
    /// Guards the one-time wiring in OnAppearing, so returning to the page does not add the
    /// materials tab twice or reassign the tab view models.
    /// </summary>
    private bool isLoaded = false;

    private Albelio.Solrimex.Mobile.Views.Worksheet.WorksheetGeneralTabView generalTab;
    private Albelio.Solrimex.Mobile.Views.Worksheet.WorksheetFacilitiesTabView facilitiesTab;
    private Albelio.Solrimex.Mobile.Views.Worksheet.WorksheetHoursTabView hoursTab;
    private Albelio.Solrimex.Mobile.Views.Worksheet.WorksheetProductsTabView productsTab;

    /// <summary>
    /// OnAppearing reads this without a null check, so it must be set before the page is shown.
    /// </summary>
    public WorksheetViewModel WorksheetViewModel { get; set; }
    private TransitsOnWorksheetType transitsOnWorksheetType;
    public TransitsOnWorksheetType TransitsOnWorksheetType
    {
        get
        {
            return transitsOnWorksheetType;
        }
        set
        {
            transitsOnWorksheetType = value;
            // The transit tab exists from the constructor on, so this setter works any time after
            // construction; the getter only reports the last value set here.
            facilitiesTab.TransitsOnWorksheetType = transitsOnWorksheetType;
        }

    }
    public WorksheetPage()
    {
        InitializeComponent();

        generalTab = new Views.Worksheet.WorksheetGeneralTabView();
        facilitiesTab = new Views.Worksheet.WorksheetFacilitiesTabView();
        hoursTab = new Views.Worksheet.WorksheetHoursTabView();
        productsTab = new Views.Worksheet.WorksheetProductsTabView();

        // Add tab views to the content area
        Grid.SetRow(generalTab, 2);
        Grid.SetColumn(generalTab, 0);
        grid.Children.Add(generalTab);
        // All four views occupy row 2, column 0 and overlap, so only the general tab starts
        // visible.
        generalTab.IsVisible = true;

        Grid.SetRow(facilitiesTab, 2);
        Grid.SetColumn(facilitiesTab, 0);
        grid.Children.Add(facilitiesTab);
        facilitiesTab.IsVisible = false;

        Grid.SetRow(hoursTab, 2);
        Grid.SetColumn(hoursTab, 0);
        grid.Children.Add(hoursTab);
        hoursTab.IsVisible = false;

        Grid.SetRow(productsTab, 2);
        Grid.SetColumn(productsTab, 0);
        grid.Children.Add(productsTab);
        productsTab.IsVisible = false;

        // Add the tab bar items 
        albelioTabBar.AddTab(new Controls.AlbelioTab { Text = AppResources.General, View = generalTab });
        // The materials tab is not added here; OnAppearing adds it only when the order kind is
        // "R".
        albelioTabBar.AddTab(new Controls.AlbelioTab { Text = AppResources.Transit, View = facilitiesTab });
        albelioTabBar.AddTab(new Controls.AlbelioTab { Text = AppResources.Hours, View = hoursTab });
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();

        // Update close button text
        if (!string.IsNullOrWhiteSpace(WorksheetViewModel.Worksheet.No))
        {
            // This branch sits outside the isLoaded guard, so a worksheet without a number sends
            // "worksheet_ready_for_save" on every appearance, not only the first.
            saveButton.Text = AppResources.Close;
        }
        else
        {
            // Otherwise we notify the listeners that the worksheet is ready for save
            MessagingCenter.Send(Application.Current, "worksheet_ready_for_save", WorksheetViewModel);
        }

        // Build the view models
        if (!isLoaded)
        {
            isLoaded = true;
            generalTab.WorksheetViewModel = WorksheetViewModel;
            facilitiesTab.Worksheet = WorksheetViewModel;
            hoursTab.Worksheet = WorksheetViewModel;
            productsTab.Worksheet = WorksheetViewModel;

            if (WorksheetViewModel.Order_Kind == "R")
            {
                albelioTabBar.AddTab(new Controls.AlbelioTab { Text = AppResources.Material, View = productsTab });
            }
            
            // Runs only after every tab, including the optional materials tab, has been added.
            albelioTabBar.OnAppearing();
        }
    }

    private void saveButton_Clicked(object sender, EventArgs e)
    {
        save();
        // PopAsync is not awaited, so navigation proceeds after save has stored the worksheet and
        // raised OnClosing.
        Navigation.PopAsync(true);
    }

    private void save()
    {
        // If this is a new worksheet, then mark it as draft and save it
        if (string.IsNullOrWhiteSpace(WorksheetViewModel.Worksheet.No))
        {
            // A new worksheet marked ReadyForSync is set back to Draft before saving; any other
            // status is kept. Worksheets that already have a number are not saved here.
            if (WorksheetViewModel.Worksheet.RecordStatus == LocalRecordStatus.ReadyForSync)
            {
                WorksheetViewModel.Worksheet.RecordStatus = LocalRecordStatus.Draft;
            }

            WorksheetHelper.SaveWorksheet(WorksheetViewModel);
        }

        // Notify listeners that the worksheet has closed
        if (OnClosing != null)
        {
            OnClosing(this, EventArgs.Empty);
        }
    }

    public event EventHandler OnClosing;

    protected override bool OnBackButtonPressed()
    {
        save();
        // Saving runs before the default back handling, so the page is still on the navigation
        // stack when OnClosing fires.
        return base.OnBackButtonPressed();
    }
}
