using System.Globalization;
using Albelio.Solrimex.Api;
using Albelio.Solrimex.Mobile.Common;
using Albelio.Solrimex.Mobile.Interfaces;

namespace Albelio.Solrimex.Tests;

public class PlatformServiceTests
{
    private static string data(string file) => Path.Combine(AppContext.BaseDirectory, "data", file);

    [Fact]
    public void ThePictureServicesMeasureRealImagesAndTurnAPhotoUpright()
    {
        using var app = TestApp.Start(logIn: false);
        var photo = Path.Combine(app.DataFolder, "photo.jpg");

        var (plan, stored, rotation, upright) = app.Host.Loop.Invoke(() =>
        {
            var sizes = DependencyService.Get<IImageSizeCalculator>();
            var rotator = DependencyService.Get<IImageRotationService>();
            var plan = sizes.GetRealImageSize(data("plan-landscape.png"));
            var stored = sizes.GetRealImageSize(data("photo-turned.jpg"));
            RotationResult rotation;
            // As the app does: the photo is turned while its own stream on the copy is still open.
            using (var source = File.OpenRead(data("photo-turned.jpg")))
            using (var local = File.OpenWrite(photo))
            {
                source.CopyTo(local);
                rotation = rotator.Rotate(photo);
            }
            return (plan, stored, rotation, sizes.GetRealImageSize(photo));
        });

        Assert.Equal((40, 24), (plan.Width, plan.Height));
        // Stored landscape, but the camera was held upright (EXIF orientation 6).
        Assert.Equal((128, 64), (stored.Width, stored.Height));
        Assert.True(rotation.Success);
        Assert.False(rotation.IsLandscape);
        Assert.Equal((64, 128), (upright.Width, upright.Height));

        // A picture without an orientation is left as it is.
        var planCopy = Path.Combine(app.DataFolder, "plan.png");
        File.Copy(data("plan-landscape.png"), planCopy);
        var kept = app.Host.Loop.Invoke(() => DependencyService.Get<IImageRotationService>().Rotate(planCopy));
        Assert.True(kept.Success && kept.IsLandscape);
        Assert.Equal(File.ReadAllBytes(data("plan-landscape.png")), File.ReadAllBytes(planCopy));
    }

    [Fact]
    public void TheLoginPageChoosesTheDevicesLanguageAndSendsIt()
    {
        // The host's phone is set to Dutch; the server lists English first.
        using var app = TestApp.Start(logIn: false, seed: store =>
            store.Data.Languages.Insert(0, new ApiLanguage { No = 1, Description = "English", ISO_code = "EN", Key = "1" }));
        app.WaitForScreen("picker languagePicker [] = \"Nederlands\": English | Nederlands");
        app.LogIn();
        lock (app.Store.Sync)
            Assert.Equal(0, Assert.Single(app.Store.Sessions.Values).Language);
    }
}
