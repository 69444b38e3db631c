/*
 * Displays one resource order line as a list item, binding its XAML to the view itself and showing
 * the measure label when the line's order type matches "ZAGEN".
 */
using Albelio.Solrimex.Api;
using System;
using Microsoft.Maui.Controls;

namespace Albelio.Solrimex.Mobile.Views.ResourceOrder;

public partial class ResouceOrderLineListItemView : ContentView
{
    public static readonly BindableProperty ApiResourceLinesProperty =
        BindableProperty.Create(nameof(ApiResourceLines),
            typeof(ApiResourceLines), typeof(ResouceOrderLineListItemView),
            new ApiResourceLines(), BindingMode.OneWay);

    public ApiResourceLines ApiResourceLines
    {
        set
        {
            SetValue(ApiResourceLinesProperty, value);
            // The upper-cased comparison matches the type in any letter case; nothing here hides
            // the label again once shown.
            if (value.Order_Type.ToUpper().Equals("ZAGEN"))
            {
                measureLabel.IsVisible = true;
            }
            OnPropertyChanged(nameof(ApiResourceLines));
        }
        get => (ApiResourceLines)GetValue(ApiResourceLinesProperty);
    }
    public ResouceOrderLineListItemView()
	{
        // Setting the context to the view lets XAML bindings resolve against ApiResourceLines.
        BindingContext = this;
        InitializeComponent();
    }
}
