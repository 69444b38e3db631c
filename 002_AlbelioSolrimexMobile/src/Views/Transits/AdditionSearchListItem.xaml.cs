/*
 * A reusable view that shows a code and a description and raises Pressed when its click handler
 * runs, carrying the WizardItem and Pricebook values that callers assign.
 */
using Albelio.Solrimex.Mobile.Models;
using Albelio.Solrimex.Mobile.Repositories;

namespace Albelio.Solrimex.Mobile.Views.Transits;

public partial class AdditionSearchListItem : ContentView
{
    /// <summary>
    /// Until Code is set, the view shows this default.
    /// </summary>
    public static readonly BindableProperty CodeLabelProperty = BindableProperty.Create(nameof(Code), typeof(string), typeof(AdditionItem), "201A");
    public static readonly BindableProperty DescriptionLabelProperty = BindableProperty.Create(nameof(Description), typeof(string), typeof(AdditionItem), AlbelioTranslations.AppResources.EditDescription);
    public event EventHandler Pressed;

    public UnitWizardItemImplementationViewModel WizardItem { get; set; }
    public UnitPricebook Pricebook { get; set; }
    public string Code
    {
        get => (string)GetValue(CodeLabelProperty);
        set => SetValue(CodeLabelProperty, value);
    }
    public string Description
    {
        get => (string)GetValue(DescriptionLabelProperty);
        set => SetValue(DescriptionLabelProperty, value);
    }
    
    public AdditionSearchListItem()
	{
		// Points XAML bindings at the view's own Code and Description properties.
		BindingContext = this;
		InitializeComponent();
	}
	private void Handle_Clicked(object sender, EventArgs e)
	{
		// Passes this view as sender so handlers can read its WizardItem and Pricebook; it does
		// nothing when there are no subscribers.
		Pressed?.Invoke(this, e);
	}
}
