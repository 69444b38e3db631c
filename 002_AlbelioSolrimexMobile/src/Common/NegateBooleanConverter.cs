/*
 * Inverts a boolean in both binding directions, so a bound flag can drive the opposite view state.
 */
using System;
using Microsoft.Maui.Controls;

namespace Albelio.Solrimex.Mobile.Common
{
    public class NegateBooleanConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A null or non-bool value makes this cast throw.
            return !(bool)value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return !(bool)value;
        }
    }
}
