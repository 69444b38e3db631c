/*
 * Removes parentheses and line breaks from a string and trims surrounding whitespace.
 */
namespace Albelio.Solrimex.Mobile.Helpers;

public class QRHelper
{
    public static string Strip(string v)
    {
        return v.Replace("(", "").Replace(")", "").Replace("\r\n", "").Replace("\n", "").Trim();
    }
}
