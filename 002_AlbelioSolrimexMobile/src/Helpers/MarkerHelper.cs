/*
 * Maps marker states to display colours, as Color values or as hex strings, looked up from
 * OptionRepository.Instance.MarkerColors by the state's integer code and cached per state in two
 * static lists. A missing entry or a failing lookup falls back to a fixed red, and that fallback
 * is cached too, so later changes to the option colours are not seen for a state already asked
 * for. Darker derives a shade from any colour.
 */
using System;
using System.Collections.Generic;
using Albelio.Solrimex.Api;
using Albelio.Solrimex.Mobile.Repositories;
using Console = System.Console;

namespace Albelio.Solrimex.Mobile.Helpers;

public static class MarkerHelper
{
    private static List<Tuple<MarkerState, Microsoft.Maui.Graphics.Color>> colors;

    private static List<Tuple<MarkerState, string>> hexes;

    public static Microsoft.Maui.Graphics.Color ColorByState(this MarkerState markerState)
    {
        if (colors == null)
        {
            colors = new List<Tuple<MarkerState, Microsoft.Maui.Graphics.Color>>();
        }
        else
        {
            var col = colors.Find(x => x.Item1 == markerState);
            if (col != null)
            {
                return col.Item2;
            }
        }
        
        // Default color is front color for section plaatsing
        var color = Microsoft.Maui.Graphics.Color.FromRgb(212, 34, 34);
        string code = ((int)markerState).ToString();
        try
        {
            // The code is the enum's integer as text, so a state with value 2 matches an option
            // whose Code is "2"; its textvalue is read as a hex colour.
            var dColor = OptionRepository.Instance.MarkerColors.Find(x => x.Code.Equals(code));
            if (dColor != null)
            {
                color = Microsoft.Maui.Graphics.Color.FromHex(dColor.textvalue);
            }
        }
        catch (Exception e)
        {
            Console.WriteLine(e);

        }

        colors.Add(new Tuple<MarkerState, Microsoft.Maui.Graphics.Color>(markerState, color));
        return color;
    }
    
    public static string HexColorByState(this MarkerState markerState)
    {
        if (hexes == null)
        {
            hexes = new List<Tuple<MarkerState, string>>();
        }
        else
        {
            var col = hexes.Find(x => x.Item1 == markerState);
            if (col != null)
            {
                return col.Item2;
            }
        }
        
        // Default color is front color for section plaatsing
        string color = "#FF0000";
        string code = ((int)markerState).ToString();
        try
        {
            var dColor = OptionRepository.Instance.MarkerColors.Find(x => x.Code.Equals(code));
            if (dColor != null)
            {
                color = dColor.textvalue;
            }
        }
        catch (Exception e)
        {
            Console.WriteLine(e);
        }

        hexes.Add(new Tuple<MarkerState, string>(markerState, color));
        return color;
    }

    public static Microsoft.Maui.Graphics.Color Darker(this Microsoft.Maui.Graphics.Color originalColor)
    {
        // Divides the HSL luminosity by 1.5, so 0.6 becomes 0.4 while hue and saturation stay.
        return originalColor.WithLuminosity(originalColor.GetLuminosity() / 1.5f);
    }
}
