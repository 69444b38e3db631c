/*
 * A value converter that turns a bool into the localized Yes or No text, and turns text back into
 * true when it contains the localized Yes, ignoring case.
 */
using System;

namespace Albelio.Solrimex.Mobile.Common
{
    public class TrueFalseConverter : IValueConverter
    {
        public object? Convert(object? value, Type targetType, object? parameter, System.Globalization.CultureInfo culture)
        {
            // A null value throws NullReferenceException on unboxing, and a non-bool value throws
            // InvalidCastException.
            if (!(bool)value!)
                return AlbelioTranslations.AppResources.No;
            else
                return AlbelioTranslations.AppResources.Yes;
        }

        public object? ConvertBack(object? value, Type targetType, object? parameter, System.Globalization.CultureInfo culture)
        {
            // This is a substring match, so any longer text containing the Yes word also yields
            // true.
            return (value.ToString()!.ToLower()!.Contains(AlbelioTranslations.AppResources.Yes.ToLower()));
        }
    }
}
