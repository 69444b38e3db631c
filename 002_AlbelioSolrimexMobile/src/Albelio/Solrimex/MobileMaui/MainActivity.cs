/*
 * Declares the Android launcher activity: portrait only, with the splash theme, and it handles
 * size and orientation changes itself instead of being recreated. OnCreate keeps the screen on and
 * adds a certificate check that accepts only certificates with no SSL policy errors. It also
 * replaces the VM policy, registers Localize with the dependency service and stores the screen
 * width for the shared App.
 */
using Microsoft.Maui;
using Android;
using Android.App;
using Android.Content.PM;
using Android.Text;
using Android.Views;
using Microsoft.Maui.Controls;

namespace Albelio.Solrimex.MobileMaui;

[Activity(Theme = "@style/Maui.SplashTheme", MainLauncher = true, ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation, ScreenOrientation = ScreenOrientation.Portrait, Label ="Workspace")]
public class MainActivity : MauiAppCompatActivity
{
    protected override void OnCreate(Android.OS.Bundle? savedInstanceState)
    {
        base.OnCreate(savedInstanceState);
        Window.SetFlags(WindowManagerFlags.KeepScreenOn, WindowManagerFlags.KeepScreenOn);
        System.Net.ServicePointManager.ServerCertificateValidationCallback += (sender, cert, chain, sslPolicyErrors) => { return sslPolicyErrors == System.Net.Security.SslPolicyErrors.None; };
        Android.OS.StrictMode.SetVmPolicy(new Android.OS.StrictMode.VmPolicy.Builder().Build());
        DependencyService.Register<Localize>();

        var width = Resources.DisplayMetrics.WidthPixels;
        var height = Resources.DisplayMetrics.HeightPixels;
        var density = Resources.DisplayMetrics.Density;

        // Converts pixels to device-independent units; for example, 1080 pixels at density 3 gives
        // (1080 - 0.5) / 3 ≈ 359.83.
        App.ScreenWidth = (width - 0.5f) / density;
    }
}
