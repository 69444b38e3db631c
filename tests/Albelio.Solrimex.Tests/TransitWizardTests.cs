using Albelio.Solrimex.Api;
using Albelio.Solrimex.Mobile.Models;
using Albelio.Solrimex.MobileMaui;

namespace Albelio.Solrimex.Tests;

/// <summary>
/// Jobs J18-J25: transits on a construction worksheet, from the worksheet's Transit tab, through the
/// app's own pages.
/// </summary>
public class TransitWizardTests
{
    internal static readonly string Photo = Path.Combine(AppContext.BaseDirectory, "data", "photo-landscape.jpg");

    /// <summary>Logs in, syncs the construction data and opens a new worksheet's Transit tab.</summary>
    internal static TestApp OpenTransitTab(string project = "SO26001 - Brandwerend afdichten kantoor Noord")
    {
        var app = TestApp.Start();
        app.OpenWorkspace("Constructie", "DashboardPage");
        app.Steps("tap addNewButton", "answer " + project);
        app.WaitForScreen("== WorksheetPage");
        app.Steps("tap Sparing");
        app.WaitForScreen("newButton");
        return app;
    }

    internal static void Next(TestApp app, string expect)
    {
        app.Steps("tap Volgende");
        app.WaitForScreen(expect);
    }

    /// <summary>The worksheet's stored rows: (worksheet, transits, units, pictures, item lines).</summary>
    internal static (FSWorksheet sheet, List<TransitInput> transits, List<UnitInput> units, List<TransitPicture> pictures, List<FSWItemLine> items) Stored(TestApp app) =>
        app.Host.Loop.Invoke(() =>
        {
            var db = App.Database.Connection;
            var sheet = db.Query<FSWorksheet>("SELECT * FROM FSWorksheet").Single();
            var transits = db.Query<TransitInput>("SELECT * FROM TransitInput WHERE GuidReference = ?", sheet.LocalGuid);
            var units = db.Query<UnitInput>("SELECT * FROM UnitInput");
            var pictures = db.Query<TransitPicture>("SELECT * FROM TransitPicture WHERE GuidReference <> ''");
            var items = db.Query<FSWItemLine>("SELECT * FROM FSWItemLine WHERE GuidReference = ?", sheet.LocalGuid);
            return (sheet, transits, units, pictures, items);
        });

    /// <summary>
    /// Steps a new transit through the location, QR, photo, question and units pages, up to the
    /// additions page, with a KABEL-01 unit of quantity 2 added through the unit wizard.
    /// </summary>
    internal static void NewTransitToAdditions(TestApp app, string code)
    {
        app.Steps("tap newButton");
        app.WaitForScreen("Selecteer tekening");
        app.Steps("tap \"Begane grond\"");
        Next(app, "pageTitleLabel \"Begane grond\"");
        app.Steps("tap crosshairZoomContainer at 150,100");
        Next(app, "Code scannen");
        app.Steps("tap \"Code scannen\"");
        app.WaitForScreen("scanner");
        app.Steps("scan " + code);
        app.WaitForScreen("codeTextLabel \"" + code + "\"");
        Next(app, "Foto voor maken");
        app.Steps("tap \"Foto voor maken\"", "photo " + Photo);
        app.WaitForScreen("transitImageView");
        Next(app, "Sparingnummer");
        app.Steps("type questionInput 4");
        Next(app, "Verdieping");
        Next(app, "Ruimte");
        app.Steps("type questionInput Meterkast");
        Next(app, "Indicatie");
        app.Steps("select picker Kabel");
        Next(app, "Bouwdeel");
        Next(app, "Brandweerstand");
        app.Steps("select picker EI 30");
        Next(app, "Wand");
        app.Steps("select picker Wand");
        Next(app, "Gipsplaat");
        app.Steps("select picker Gipsplaat");
        Next(app, "Nieuwe unit toevoegen");
        app.Steps("tap addButton");
        app.WaitForScreen("Wat gaat er door de sparing?");
        app.Steps("select picker Kabels");
        Next(app, "amountEntry");
        app.Steps("type amountEntry 2", "tap Opslaan");
        app.WaitForScreen("codeLabel \"U-KABEL30\"");
        Next(app, "Nieuwe toeslag toevoegen");
    }

    [Fact]
    public void J18_NewTransitThroughTheWizardIsStoredWithPicturesUnitsMarkerAndMaterials()
    {
        using var app = OpenTransitTab();
        NewTransitToAdditions(app, "Q-NEW-001");
        Next(app, "Opmerking");
        app.Steps("type questionInput Afgekit");
        Next(app, "Foto na maken");
        app.Steps("tap \"Foto na maken\"", "photo " + Photo);
        app.WaitForScreen("transitImageView");
        Next(app, "Is de sparing gereed?");
        app.Steps("tap Ja");
        app.WaitForScreen("\"Q-NEW-001 | 4 | Meterkast | Begane grond\"");
        app.Host.WaitForIdle();

        var (sheet, transits, units, pictures, items) = Stored(app);
        var transit = Assert.Single(transits);
        Assert.Equal(("Q-NEW-001", "4", "Begane grond", "Meterkast", "K", "Afgekit"), (transit.Code, transit.Reference, transit.Floor, transit.Room, transit.Indication, transit.Comment));
        Assert.Equal(("EI 30", "Wand", "Gipsplaat"), (transit.Fire_Retardancy_Factor, transit.Construction_Category, transit.Construction));
        Assert.Equal(TransitStatus.Finished, transit.Status);
        Assert.Equal(new[] { ("U-BASIS", 1m), ("U-KABEL30", 2m) }, units.Where(u => u.GuidReference == transit.LocalGuid).OrderBy(u => u.UnitPriceCode).Select(u => (u.UnitPriceCode, u.Quantity)));
        Assert.All(units, u => Assert.True(u.Finished));
        Assert.Equal(new[] { "AFTER", "BEFORE" }, pictures.Where(p => p.GuidReference == transit.LocalGuid).Select(p => p.Document_Type).OrderBy(x => x));
        Assert.All(pictures, p => Assert.True(File.Exists(Path.Combine(app.DataFolder, "files", "AlbelioCache", "SL00001", p.File)), p.File));
        var marker = app.Host.Loop.Invoke(() => Mobile.Repositories.MarkerRepository.FindByCode("Q-NEW-001"));
        Assert.Equal((transit.LocalGuid, 1), (marker.GuidReference, marker.Plan_Id));
        Assert.NotEmpty(items);
    }
}
