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
    /// Steps a new transit through the location, QR, photo and question pages to the units page.
    /// </summary>
    internal static void NewTransitToUnits(TestApp app, string code)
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
    }

    /// <summary>On the units page: a cable unit (U-KABEL30, and its base unit U-BASIS) through the unit wizard.</summary>
    internal static void AddCableUnit(TestApp app, int quantity)
    {
        app.Steps("tap addButton");
        app.WaitForScreen("Wat gaat er door de sparing?");
        app.Steps("select picker Kabels");
        Next(app, "amountEntry");
        app.Steps("type amountEntry " + quantity, "tap Opslaan");
        app.WaitForScreen("codeLabel \"U-KABEL30\"");
    }

    /// <summary>The stored units of the worksheet's transit with that code, once the condition holds.</summary>
    internal static List<UnitInput> StoredUnits(TestApp app, string code, Func<List<UnitInput>, bool> until)
    {
        List<UnitInput> units = null;
        app.Host.WaitFor(() => until(units = App.Database.Connection.Query<UnitInput>("SELECT * FROM UnitInput WHERE Transit_Code = ? ORDER BY UnitPriceCode", code)), 10000);
        return units;
    }

    [Fact]
    public void J18_NewTransitThroughTheWizardIsStoredWithPicturesUnitsMarkerAndMaterials()
    {
        using var app = OpenTransitTab();
        NewTransitToUnits(app, "Q-NEW-001");
        AddCableUnit(app, 2);
        Next(app, "Nieuwe toeslag toevoegen");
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
        // Booked from the units' budget lines: U-BASIS 0.1 wool and 0.5 kit, U-KABEL30 0.5 kit a piece.
        Assert.Equal(new[] { ("P-KIT", 1.5m), ("P-WOL", 0.1m) }, items.OrderBy(i => i.Item_No).Select(i => (i.Item_No, i.Quantity)));
    }

    [Fact]
    public void J19_UnitsPageAddsHelpAndWizardUnitsEditsAndRemovesThemAndStoresThem()
    {
        using var app = OpenTransitTab();
        NewTransitToUnits(app, "Q-NEW-019");

        // Help: the situation is not among the answers, so an OVERIG unit is written by hand.
        app.Steps("tap addButton");
        app.WaitForScreen("Wat gaat er door de sparing?");
        app.Steps("tap Help", "answer Nee");
        app.WaitForScreen("== HelpWizardPage");
        app.Steps("tap Anders");
        app.WaitForScreen("== NewUnitHelpPage");
        app.Steps("type \"Aantal units\" 2", "tap Opslaan");
        app.WaitForScreen("codeLabel \"U-OVERIG\"");

        // Edit its amount, then add a unit through the wizard (which saves the worksheet).
        app.Steps("tap amountLabel");
        app.WaitForScreen("== SolutionEditPage");
        app.Steps("type amountEntry 3", "tap Opslaan");
        app.WaitForScreen("amountLabel \"3\"");
        AddCableUnit(app, 2);

        // Remove the first row, the base unit.
        app.Steps("tap removeImageButton", "answer Ja");
        var units = StoredUnits(app, "Q-NEW-019", u => u.Count == 2);
        Assert.Equal(new[] { ("U-KABEL30", 2m), ("U-OVERIG", 3m) }, units.Select(u => (u.UnitPriceCode, u.Quantity)));
        Assert.Equal("OVERIG", units[1].Solution_Type);
        Assert.DoesNotContain("U-BASIS", app.Show());
    }

    [Fact]
    public void J20_SurchargesAreStoredAsToeslagUnitsAndRemovedAgain()
    {
        using var app = OpenTransitTab();
        NewTransitToUnits(app, "Q-NEW-020");
        AddCableUnit(app, 1);
        Next(app, "Nieuwe toeslag toevoegen");
        app.Steps("tap addButton");
        app.WaitForScreen("T-HOOGTE");
        app.Steps("tap pressButton", "answer 3");
        app.WaitForScreen("codeLabel \"T-HOOGTE\"");
        Next(app, "Opmerking");
        var surcharge = Assert.Single(StoredUnits(app, "Q-NEW-020", u => u.Count == 3), u => u.Unit_Type == "TOESLAG");
        Assert.Equal(("T-HOOGTE", 3m, "N"), (surcharge.UnitPriceCode, surcharge.Quantity, surcharge.Status));

        app.Steps("tap Vorige", "tap pressButton", "answer Verwijderen");
        Next(app, "Opmerking");
        Assert.DoesNotContain(StoredUnits(app, "Q-NEW-020", u => u.Count == 2), u => u.Unit_Type == "TOESLAG");
    }
}
