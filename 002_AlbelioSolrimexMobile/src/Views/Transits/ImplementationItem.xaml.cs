/*
 * A content view that holds one ImplementationViewModel as a bindable property. Its XAML binds
 * against the view itself, because the constructor makes the view its own binding context.
 */
using System.Runtime.CompilerServices;
using Microsoft.Maui.Controls.Xaml;
using Albelio.Solrimex.Mobile.ViewModels;

namespace Albelio.Solrimex.Mobile.Views.Transits;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class ImplementationItem : ContentView
{
	/// <summary>
	/// The default view model is created once, when this static field is initialized, so every item
	/// that never gets a Solution shares that same instance. OneWay binding means changes flow only
	/// from the source into this view.
	/// </summary>
	public static readonly BindableProperty SolutionProperty = BindableProperty.Create(nameof(Solution), typeof(ImplementationViewModel), typeof(ImplementationItem), new ImplementationViewModel(), BindingMode.OneWay);

	public ImplementationViewModel Solution { get => (ImplementationViewModel)GetValue(SolutionProperty); set => SetValue(SolutionProperty, value); }

	public ImplementationItem()
	{
		// This is set before InitializeComponent, so bindings created while the markup loads
		// already resolve against this view.
		BindingContext = this;

		InitializeComponent();
	}
}
