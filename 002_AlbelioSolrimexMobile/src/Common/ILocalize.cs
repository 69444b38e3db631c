/*
 * A base class whose virtual members return no culture and ignore locale changes unless a subclass
 * overrides them.
 */
using System.Globalization;

namespace Albelio.Solrimex.Mobile.Common
{
    /// <summary>
    /// platform specific implementations here
    /// </summary>
    public class ILocalize
    {
        public virtual CultureInfo? GetCurrentCultureInfo()
        {
            return null;
        }

        public virtual void SetLocale(CultureInfo? ci)
        {
        }
    }
}
