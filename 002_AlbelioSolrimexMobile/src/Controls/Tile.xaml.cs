/*
 * A reusable tile view that exposes source and title text as bindable properties with defaults,
 * and binds to itself so its XAML reads them.
 */
namespace Albelio.Solrimex.Mobile.Controls;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class Tile : ContentView
{
    public static readonly BindableProperty SourceLabelProperty = BindableProperty.Create("SourceLabel", typeof(string), typeof(Tile), "construction");

    public string Source
    {
        get => (string)GetValue(SourceLabelProperty);

        set
        {
            SetValue(SourceLabelProperty, value);
            // Also raises a change under the CLR name, since the bindable property is registered
            // as SourceLabel.
            OnPropertyChanged(nameof(Source));
        }
    }

    public Tile()
	{
		// Set before InitializeComponent so the markup's bindings resolve against this tile's
		// properties.
		BindingContext = this;

		InitializeComponent();
	}

    public static readonly BindableProperty TitleLabelProperty = BindableProperty.Create("TitleLabel", typeof(string), typeof(Tile), "Constructie");

    public string Title
    {
        get => (string)GetValue(TitleLabelProperty);

        set
        {
            SetValue(TitleLabelProperty, value);
            OnPropertyChanged(nameof(Title));
        }
    }

    public object Tag { get; set; }

    public event EventHandler Tapped;
}
