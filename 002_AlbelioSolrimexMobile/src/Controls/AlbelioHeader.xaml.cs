/*
 * Each bindable property pushes its new value straight into a named control from the XAML, so
 * those controls change only through these callbacks, the sync handlers and EnableSyncButton.
 */
namespace Albelio.Solrimex.Mobile.Controls;

/// <summary>
/// Page header: the menu button brings back the workspace (albelio_menu_pressed), the sync button
/// asks the current environment to sync (sync_button_pressed) and stays disabled until
/// EnableSyncButton, and a tappable message line shows below the title when MessageLabel is set.
/// </summary>
public partial class AlbelioHeader : ContentView
{
    /// <summary>
    /// The callback runs only when the value changes, so the label keeps its XAML text until
    /// TitleLabel is first set.
    /// </summary>
    public static readonly BindableProperty TitleLabelProperty = BindableProperty.Create(nameof(TitleLabel), typeof(string), typeof(AlbelioHeader), null,
        propertyChanged: (bindable, oldValue, newValue) => ((AlbelioHeader)bindable).titleLabel.Text = (string)newValue);

    /// <summary>
    /// Setting true at start is no change, so the button keeps its XAML visibility until
    /// SyncVisible is set to false.
    /// </summary>
    public static readonly BindableProperty SyncVisibleProperty = BindableProperty.Create(nameof(SyncVisible), typeof(bool), typeof(AlbelioHeader), true,
        propertyChanged: (bindable, oldValue, newValue) => ((AlbelioHeader)bindable).syncButton.IsVisible = (bool)newValue);

    public static readonly BindableProperty MessageLabelProperty = BindableProperty.Create(nameof(MessageLabel), typeof(string), typeof(AlbelioHeader), null,
        propertyChanged: (bindable, oldValue, newValue) =>
        {
            var header = (AlbelioHeader)bindable;
            header.messageLabel.Text = (string)newValue;
            // A null or empty message hides the line, so no blank tappable area stays below the
            // title.
            header.messageLabel.IsVisible = !string.IsNullOrEmpty((string)newValue);
        });

    public event EventHandler MessageLabelPressed;

    public AlbelioHeader()
    {
        // InitializeComponent creates the controls the property callbacks write to, so the
        // properties must not be set before it runs.
        InitializeComponent();
    }

    public string TitleLabel
    {
        get => (string)GetValue(TitleLabelProperty);
        set => SetValue(TitleLabelProperty, value);
    }

    public bool SyncVisible
    {
        get => (bool)GetValue(SyncVisibleProperty);
        set => SetValue(SyncVisibleProperty, value);
    }

    public string MessageLabel
    {
        get => (string)GetValue(MessageLabelProperty);
        set => SetValue(MessageLabelProperty, value);
    }

    public void EnableSyncButton()
    {
        syncButton.IsEnabled = true;
    }

    private void menuButton_Clicked(object sender, EventArgs e)
    {
        // Sent with ContentView as the sender type, so only subscribers registered for ContentView
        // receive it.
        MessagingCenter.Send<ContentView>(this, "albelio_menu_pressed");
    }

    private void syncButton_Clicked(object sender, EventArgs e)
    {
        // Disabled before the message is sent, so repeated presses send one request until
        // EnableSyncButton is called again.
        syncButton.IsEnabled = false;
        // Unlike the menu message, this uses Application.Current as the sender.
        MessagingCenter.Send(Application.Current, "sync_button_pressed");
    }

    private void messageLabel_Tapped(object sender, TappedEventArgs e)
    {
        MessageLabelPressed?.Invoke(this, EventArgs.Empty);
    }
}
