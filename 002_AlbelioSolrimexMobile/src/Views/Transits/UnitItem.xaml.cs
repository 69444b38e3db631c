/*
 * Displays one unit row whose code, description, amount, status, colour, state image and comment
 * are bindable properties with placeholder defaults. The view is its own binding context, so its
 * XAML reads these same properties, and assigning a non-empty comment in code expands the comment
 * row.
 */
namespace Albelio.Solrimex.Mobile.Views.Transits;

public partial class UnitItem : ContentView
{
    /// <summary>
    /// Each field is registered under its CLR property's name rather than the field's name, so
    /// bindings by name such as Code or RowColor reach it.
    /// </summary>
    public static readonly BindableProperty CodeLabelProperty = BindableProperty.Create("Code", typeof(string), typeof(UnitItem), "201A");
    public static readonly BindableProperty DescriptionLabelProperty = BindableProperty.Create("Description", typeof(string), typeof(UnitItem), AlbelioTranslations.AppResources.EditDescription);
    public static readonly BindableProperty AmountLabelProperty = BindableProperty.Create("Amount", typeof(string), typeof(UnitItem), "1ST");
    public static readonly BindableProperty StatusLabelProperty = BindableProperty.Create("Status", typeof(string), typeof(UnitItem), "M");
    public static readonly BindableProperty TextColorProperty = BindableProperty.Create("RowColor", typeof(Color), typeof(UnitItem), Color.FromRgb(0, 0, 0));

    public static readonly BindableProperty StateImageProperty = BindableProperty.Create("StateImage", typeof(string), typeof(UnitItem), "list.png");

    public static readonly BindableProperty CommentLabelProperty = BindableProperty.Create("Comment", typeof(string), typeof(UnitItem), "");

    public UnitItem()
	{
        // Set before InitializeComponent so the XAML bindings resolve against this view's own
        // properties instead of a context inherited from the parent.
        this.BindingContext = this;

        InitializeComponent();
	}

    public string Code
    {
        get { return (string)GetValue(CodeLabelProperty); }
        set { SetValue(CodeLabelProperty, value); }
    }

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

    public string Status
    {
        get { return (string)GetValue(StatusLabelProperty); }
        set { SetValue(StatusLabelProperty, value); }
    }

    public Color RowColor
    {
        get { return (Color)GetValue(TextColorProperty); }
        set { SetValue(TextColorProperty, value); }
    }

    public string StateImage
    {
        get { return (string)GetValue(StateImageProperty); }
        set { SetValue(StateImageProperty, value); }
    }

    public string Comment
    {
        get { return (string)GetValue(CommentLabelProperty); }
        set
        {
            SetValue(CommentLabelProperty, value);

            // Only assignments through this setter resize the row; a binding targeting
            // CommentLabelProperty calls SetValue directly and skips it. A null or empty value
            // leaves the height unchanged.
            if (string.IsNullOrEmpty(value) == false)
                this.commentRow.Height = new GridLength(2, GridUnitType.Auto);
        }
    }
}
