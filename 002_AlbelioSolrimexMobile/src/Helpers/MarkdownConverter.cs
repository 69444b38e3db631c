/*
 * Turns a bound value into a FormattedString by passing its text to
 * MarkdownFormatter.GetFormattedString, with the converter parameter parsed as an integer size (15
 * when absent); a null value and ConvertBack both give an empty FormattedString.
 */
using System;
using System.Globalization;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Application = Microsoft.Maui.Controls.Application;

namespace Albelio.Solrimex.Mobile.Helpers;

public class MarkdownConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
        if (value != null)
        {
            return MarkdownFormatter.GetFormattedString(value.ToString(),
                parameter != null ? int.Parse(parameter.ToString()) : 15);
        }

        return new FormattedString();
    }

    public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
        return new FormattedString();
    }
}
