/*
 * Shows one row of values (code, description, amount, status) in a reusable view with a
 * configurable row colour, and re-raises a tap on its inner button as its own Pressed event. Each
 * value is a two-way bindable property, and the view is its own binding context, so its markup
 * binds straight to these properties.
 */
using System;

using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Storage;

using AlbelioTranslations;

namespace Albelio.Solrimex.Mobile.Views.Transits
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AdditionItem : ContentView
    {
        /// <summary>
        /// Each property is registered under its C# property name (Code, RowColor and so on), not
        /// the field name, so bindings and XAML attributes must use those names.
        /// </summary>
        public static readonly BindableProperty CodeLabelProperty = BindableProperty.Create(nameof(Code), typeof(string), typeof(AdditionItem), "201A", BindingMode.TwoWay);
        public static readonly BindableProperty DescriptionLabelProperty = BindableProperty.Create(nameof(Description), typeof(string), typeof(AdditionItem), AppResources.EditDescription, BindingMode.TwoWay);
        public static readonly BindableProperty AmountLabelProperty = BindableProperty.Create(nameof(Amount), typeof(string), typeof(AdditionItem), "1ST", BindingMode.TwoWay);
        public static readonly BindableProperty StatusLabelProperty = BindableProperty.Create(nameof(Status), typeof(string), typeof(AdditionItem), "N", BindingMode.TwoWay);
        public static readonly BindableProperty TextColorProperty = BindableProperty.Create(nameof(RowColor), typeof(Color), typeof(AdditionItem), Color.FromRgb(0, 0, 0), BindingMode.TwoWay);
        
        public AdditionItem()
        {
            // Setting this before InitializeComponent lets bindings built while loading the markup
            // resolve against this view. Because it is set explicitly, this view does not inherit
            // its parent's binding context.
            this.BindingContext = this;
            InitializeComponent();
            
            
            this.pressButton.Clicked += (sender, e) =>
            {

                // Sender is this view, not the inner button, and with no subscribers nothing
                // happens.
                Pressed?.Invoke(this, e);
            };
        }
        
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

        public string Amount
        {
            get => (string)GetValue(AmountLabelProperty);
            set => SetValue(AmountLabelProperty, value);
        }

        public string Status
        {
            get => (string)GetValue(StatusLabelProperty);
            set => SetValue(StatusLabelProperty, value);
        }
        public Color RowColor
        {
            get => (Color)GetValue(TextColorProperty);
            set => SetValue(TextColorProperty, value);
        }

        public event EventHandler Pressed;

    }
}
