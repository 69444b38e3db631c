/*
 * Shows one worksheet hours row as a description, an hours text and a state color, each a bindable
 * property a parent page can set or bind, while the view binds to itself so its XAML reads them.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

using Albelio.Solrimex.Mobile.Models;
using AlbelioTranslations;

namespace Albelio.Solrimex.Mobile.Views.Worksheet;

public partial class WorkHoursListItem : ContentView
{
    public static readonly BindableProperty DescriptionLabelProperty =
      BindableProperty.Create("Description", typeof(string), typeof(WorkHoursListItem), AppResources.WorkHours);

    public static readonly BindableProperty HoursLabelProperty =
        BindableProperty.Create("Hours", typeof(string), typeof(WorkHoursListItem), "0.0");

    public static readonly BindableProperty StateColorProperty =
        BindableProperty.Create("StateColor", typeof(Color), typeof(WorkHoursListItem), Color.FromRgb(0, 0, 0));



    public WorkHoursListItem()
    {
        // Pointing the binding context at the view itself lets the XAML bindings resolve against
        // these properties.
        this.BindingContext = this;

        this.InitializeComponent();
    }

    public string Description
    {
        get => (string)GetValue(DescriptionLabelProperty);
        set => SetValue(DescriptionLabelProperty, value);
    }

    public string Hours
    {
        get => (string)GetValue(HoursLabelProperty);
        set => SetValue(HoursLabelProperty, value);
    }

    public Color StateColor
    {
        get => (Color)GetValue(StateColorProperty);
        set => SetValue(StateColorProperty, value);
    }

    /// <summary>
    /// A plain property, not bindable, so setting it raises no change notification.
    /// </summary>
    public FSWorksheetHourline WorksheetHourLine { get; set; }

}
