/*
 * Title view exposing a bindable Solution text, defaulting to a localized resource string, which
 * its own markup binds to through a self-assigned binding context.
 */
using AlbelioTranslations;

namespace Albelio.Solrimex.Mobile.Views.Transits;

public partial class UnitListSolutionTitleView : ContentView
{
	/// <summary>
	/// The default is read from AppResources once, when the type is first initialized.
	/// </summary>
	public static readonly BindableProperty SolutionLabelProperty =
		BindableProperty.Create("Solution", typeof(string), typeof(UnitListSolutionTitleView), AppResources.Solution);

	public string Solution
	{
		get { return (string) GetValue(SolutionLabelProperty); }
		set { SetValue(SolutionLabelProperty, value); }
	}

	public UnitListSolutionTitleView()
	{
		// Set before InitializeComponent so markup bindings resolve against this view's own
		// properties.
		BindingContext = this;
		InitializeComponent();
	}
}
