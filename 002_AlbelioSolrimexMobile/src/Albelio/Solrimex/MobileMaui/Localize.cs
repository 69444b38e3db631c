using System.Globalization;
using Albelio.Solrimex.Mobile.Common;

namespace Albelio.Solrimex.MobileMaui;

/// <summary>
/// The device's language for the app: the culture the platform starts the app with, and the
/// culture the app switches its threads to.
/// </summary>
public class Localize : ILocalize
{
    public override CultureInfo? GetCurrentCultureInfo()
    {
        return CultureInfo.CurrentUICulture;
    }

    public override void SetLocale(CultureInfo? ci)
    {
        if (ci == null)
            return;
        CultureInfo.DefaultThreadCurrentCulture = ci;
        CultureInfo.DefaultThreadCurrentUICulture = ci;
        Thread.CurrentThread.CurrentCulture = ci;
        Thread.CurrentThread.CurrentUICulture = ci;
    }
}
