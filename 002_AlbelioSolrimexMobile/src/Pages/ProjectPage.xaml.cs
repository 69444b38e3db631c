/*
 * Shows one service order in a page with two tabs, project info and transits. The constructor
 * makes the page its own binding context, places both tab views in the grid and registers each
 * with the tab bar under a translated title. Assigning ServiceOrder stores it and passes the same
 * value to both tabs.
 */
using Albelio.Solrimex.Mobile.Common;
using Albelio.Solrimex.Mobile.Models;
using AlbelioTranslations;

namespace Albelio.Solrimex.Mobile.Pages;
public partial class ProjectPage : ContentPage
{
    public static readonly BindableProperty ServiceOrderProperty =
        BindableProperty.Create(propertyName: nameof(ServiceOrder),
            returnType: typeof(ServiceOrder),
            defaultValue: new ServiceOrder(),
            defaultBindingMode: BindingMode.OneWay,
            declaringType: typeof(ProjectPage)
        );
    /// <summary>
    /// Both tab views are created at field initialisation, so they exist before the constructor
    /// adds them and before any ServiceOrder assignment reaches them.
    /// </summary>
    private Views.Project.ProjectInfoTabView projectInfoTab = new Views.Project.ProjectInfoTabView();
    private Views.Project.ProjectTransitsTabView projectTransitsTab = new Views.Project.ProjectTransitsTabView();

    public ProjectPage()
	{
        BindingContext = this;
		InitializeComponent();
        addViewtoGrid(projectInfoTab);
        albelioTabBar.AddTab(new Controls.AlbelioTab { Text = AppResources.Project, View = projectInfoTab });
        addViewtoGrid(projectTransitsTab);
        albelioTabBar.AddTab(new Controls.AlbelioTab { Text = AppResources.Transits, View = projectTransitsTab });
    }

    public ServiceOrder ServiceOrder
    {
        get => (ServiceOrder)GetValue(ServiceOrderProperty);
        set
        {
            SetValue(ServiceOrderProperty, value);
            // The tabs receive the order only when this setter runs.
            projectInfoTab.ServiceOrder = value;
            projectTransitsTab.ServiceOrder = value;
        }
    }
    private void Handle_Clicked(object sender, EventArgs e)
    {
        Navigation.PopModalAsync();
    }
    private void addViewtoGrid(View page)
    {
        // Both tab views go into the same cell, row 2 and column 0, so they overlap.
        Grid.SetRow(page, 2);
        Grid.SetColumn(page, 0);
        grid.Children.Add(page);
    }

    protected override void OnAppearing()
    {
        // Passes the page's appearing event on to the tab bar.
        albelioTabBar.OnAppearing();
    }
}
