/*
 * Builds the MAUI host with App as the root application and registers the barcode reader and
 * MR.Gestures. It also adds two OpenSans fonts, which XAML refers to by the aliases
 * "OpenSansRegular" and "OpenSansSemibold".
 */
using Microsoft.Maui;
using Microsoft.Maui.Hosting;
using Microsoft.Maui.Controls.Hosting;
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Handlers;
using MR.Gestures;
using ZXing.Net.Maui.Controls;

namespace Albelio.Solrimex.MobileMaui;

public static class MauiProgram
{
    public static MauiApp CreateMauiApp()
    {
        var builder = MauiApp.CreateBuilder().UseMauiApp<App>()
            .UseBarcodeReader()
            .ConfigureMRGestures("YOUR-MRGESTURES-LICENSE-KEY")
            .ConfigureFonts(fonts => { fonts.AddFont("OpenSans-Regular.ttf", "OpenSansRegular"); fonts.AddFont("OpenSans-Semibold.ttf", "OpenSansSemibold"); });

        return builder.Build();
    }
}
