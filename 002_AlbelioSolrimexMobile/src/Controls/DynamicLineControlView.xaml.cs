/*
 * A reusable view that shows one SolutionDetailLine and exposes BorderVisible, which is true when
 * that line's Title is not blank; the view is its own binding source.
 */
using Albelio.Solrimex.Mobile.ViewModels;

namespace Albelio.Solrimex.Mobile.Controls;

public partial class DynamicLineControlView : ContentView
{
    public static readonly BindableProperty SolutionDetailLineProperty = BindableProperty.Create(nameof(SolutionDetailLine), typeof(SolutionDetailLine), typeof(DynamicLineControlView), new SolutionDetailLine(), BindingMode.TwoWay);
    public SolutionDetailLine SolutionDetailLine { get { return (SolutionDetailLine)GetValue(SolutionDetailLineProperty); }  set {
            SetValue(SolutionDetailLineProperty, value);
            // BorderVisible is recomputed only when this CLR setter runs; a binding that writes
            // SolutionDetailLineProperty directly does not pass through here.
            BorderVisible = !String.IsNullOrWhiteSpace(SolutionDetailLine.Title);
            }  }

    public static readonly BindableProperty BorderVisibleProperty = BindableProperty.Create(nameof(BorderVisible), typeof(Boolean), typeof(DynamicLineControlView), true, BindingMode.TwoWay);

    public Boolean BorderVisible
    {
        get
        {
            // The getter reads the current line's Title instead of the stored property value, so a
            // null, empty or whitespace title yields false.
            return !String.IsNullOrWhiteSpace(SolutionDetailLine.Title);
        }
        set { SetValue(BorderVisibleProperty, value); }
    }

    public DynamicLineControlView()    {
        // Makes this view its own binding context, so the XAML binds to these properties rather
        // than to an inherited context.
        BindingContext = this;
        InitializeComponent();
	}

}
