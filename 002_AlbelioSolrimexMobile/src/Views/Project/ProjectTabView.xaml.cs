/*
 * Tab content view that exposes a service order as a bindable property and binds its own XAML
 * against itself.
 */
using Albelio.Solrimex.Mobile.Controls;
using Albelio.Solrimex.Mobile.Models;

namespace Albelio.Solrimex.Mobile.Views.Project;

public partial class ProjectInfoTabView : ContentView, IAlbelioTabPage
{
    /// <summary>
    /// Binding flows one way into this view, and an empty ServiceOrder is the value until one is
    /// bound.
    /// </summary>
    public static readonly BindableProperty ServiceOrderProperty = BindableProperty.Create(
        nameof(ServiceOrder),
        typeof(Models.ServiceOrder),
        typeof(ProjectInfoTabView),
        new ServiceOrder(),
        BindingMode.OneWay

        );
    public ProjectInfoTabView()
    {
        // Makes XAML bindings without an explicit source resolve against this view's own
        // properties, such as ServiceOrder.
        BindingContext = this;
        InitializeComponent();

       
    }

    public Models.ServiceOrder ServiceOrder
    {
        get { return (Models.ServiceOrder)GetValue(ServiceOrderProperty); }
        set { SetValue(ServiceOrderProperty, value); }
    }

    

    /// <summary>
    /// Does nothing when the tab appears.
    /// </summary>
    public void OnAppearing()
    {
    }
}
