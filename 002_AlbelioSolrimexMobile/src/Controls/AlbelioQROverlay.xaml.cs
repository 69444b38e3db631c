/*
 * An overlay view that shows two bindable instruction texts and re-raises taps on its back and
 * flash buttons as its own BackClicked and FlashClicked events.
 */
using AlbelioTranslations;

namespace Albelio.Solrimex.Mobile.Controls;

public partial class AlbelioQROverlay : ContentView
{
    public event EventHandler? BackClicked;
    public event EventHandler? FlashClicked;

    /// <summary>
    /// Defaults come from the translation resources, and two-way mode lets a bound host property
    /// receive changes.
    /// </summary>
    public readonly BindableProperty TopTextProperty =
        BindableProperty.Create(nameof(TopText), typeof(string), typeof(AlbelioQROverlay), AppResources.HoldYourPhoneCloseToCode, BindingMode.TwoWay);

    public readonly BindableProperty BottomTextProperty =
        BindableProperty.Create(nameof(BottomText), typeof(string), typeof(AlbelioQROverlay), AppResources.ScanningIsAutomatic, BindingMode.TwoWay);


    public AlbelioQROverlay()
    {
        // Set before the XAML loads so its bindings read TopText and BottomText from this control.
        BindingContext = this;
        InitializeComponent();
    }

    public string TopText
    {
        get => (string)GetValue(TopTextProperty);
        set => SetValue(TopTextProperty, value);
    }

    public string BottomText
    {
        get => (string)GetValue(BottomTextProperty);
        set => SetValue(BottomTextProperty, value);
    }

    private void backButton_Clicked(object sender, EventArgs e)
    {
        // Re-raised with the overlay as sender; nothing happens when no handler is attached.
        BackClicked?.Invoke(this, e);
    }

    private void flashButton_Clicked(object sender, EventArgs e)
    {
        FlashClicked?.Invoke(this, e);
    }
}
