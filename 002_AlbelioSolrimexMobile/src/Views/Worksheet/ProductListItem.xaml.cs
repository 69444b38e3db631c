/*
 * Small list-row view whose XAML binds to its own Description and Amount bindable properties,
 * which fall back to a translated product name and "0" when unset.
 */
namespace Albelio.Solrimex.Mobile.Views.Worksheet;

using Albelio.Solrimex.Mobile.Models;
using static AlbelioTranslations.AppResources;

public partial class ProductListItem : ContentView
{
    public ProductListItem()
    {
        // Set before InitializeComponent so the XAML bindings resolve against this control's own
        // properties from the start.
        BindingContext = this;
        InitializeComponent();
    }

    /// <summary>
    /// Registered under the name Description even though the field is named
    /// DescriptionLabelProperty.
    /// </summary>
    public static readonly BindableProperty DescriptionLabelProperty = BindableProperty.Create(
        nameof(Description),
        typeof(string),
        typeof(ProductListItem),
        defaultValue: ProductName,
        defaultBindingMode: BindingMode.OneWay
    );

    public static readonly BindableProperty AmountLabelProperty = BindableProperty.Create(
        nameof(Amount),
        typeof(string),
        typeof(ProductListItem),
        defaultValue: "0",
        defaultBindingMode: BindingMode.OneWay
    );

    public string Description
    {
        get { return (string)GetValue(DescriptionLabelProperty); }
        set { SetValue(DescriptionLabelProperty, value); }
    }

    public string Amount
    {
        get { return (string)GetValue(AmountLabelProperty); }
        set { SetValue(AmountLabelProperty, value); }
    }

    /// <summary>
    /// Plain property rather than a bindable one, so assigning it raises no change notification.
    /// </summary>
    public FSWItemLine ListItem {get; set;}
}
