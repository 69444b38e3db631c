/*
 * Shows a title and a value taken from the Title and ItemText bindable properties, and reports a
 * tap on the value through ValueTapped with the current ItemText.
 */
namespace Albelio.Solrimex.Mobile.Controls;

public partial class KeyValueView : ContentView
{
    /// <summary>
    /// Defaults to "Titel" when no value is set.
    /// </summary>
    public static readonly BindableProperty TitleProperty =
        BindableProperty.Create(nameof(Title), typeof(string), typeof(KeyValueView), "Titel");

    public static readonly BindableProperty ItemTextProperty =
        BindableProperty.Create(nameof(ItemText), typeof(string), typeof(KeyValueView), "ItemText");

    public event EventHandler<string> ValueTapped;

    public KeyValueView()
    {
        // The view is its own binding source, set before InitializeComponent so the XAML bindings
        // resolve against its properties.
        BindingContext = this;
        InitializeComponent();
    }

    public string Title
    {
        get { return (string)GetValue(TitleProperty); }
        set
        {
            SetValue(TitleProperty, value);
        }
    }

    public string ItemText
    {
        get { return (string)GetValue(ItemTextProperty); }
        set
        {
            SetValue(ItemTextProperty, value);
        }
    }

    private void TapGestureRecognizer_OnTapped(object? sender, EventArgs e)
    {
        // Nothing happens if no handler is attached.
        if (ValueTapped != null) {
            ValueTapped(this, this.ItemText);
        }
    }

    /// <summary>
    /// Make this field to show clickable link
    /// </summary>
    public void ClickableLink()
    {
        // This changes only the label's decoration.
        valueLabel.TextDecorations = TextDecorations.Underline;
    }
}
