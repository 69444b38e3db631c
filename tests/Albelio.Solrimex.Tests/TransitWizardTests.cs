/*
 * Walks transits on a construction worksheet through the app's wizard pages, then checks the rows
 * stored in the phone's SQLite database. The internal static helpers are shared with
 * TransitRuleTests: OpenTransitTab starts a logged-in app and opens a new worksheet's Sparing tab,
 * NewTransitToUnits and AddCableUnit step a new transit to and through its units, and
 * EditToSurcharges and EditAndSave reopen an existing transit. Stored, StoredUnits and
 * StoredTransit read the database through App.Database.Connection, the latter two polling with
 * Host.WaitFor until the app has written the rows. Each test starts its own TestApp, so seeds and
 * stored rows stay within that test.
 */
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
    /// <summary>
    /// Only the path; callers prepend "photo " to make it a host command.
    /// </summary>
    internal static readonly string Photo = Path.Combine(AppContext.BaseDirectory, "data", "photo-landscape.jpg");

    /// <summary>Logs in, syncs the construction data and opens a new worksheet's Transit tab.</summary>
    internal static TestApp OpenTransitTab(string project = "SO26001 - Brandwerend afdichten kantoor Noord", Action<ApiStandIn.Store> seed = null)
    {
        // The seed reaches the server before the app starts, so the synced construction data
        // already includes any change it makes.
        var app = TestApp.Start(seed: seed);
        app.OpenWorkspace("Constructie", "DashboardPage");
        // The project is picked by answering with its full "number - description" text, as the
        // sheet lists it.
        app.Steps("tap addNewButton", "answer " + project);
        app.WaitForScreen("== WorksheetPage");
        app.Steps("tap Sparing");
        // newButton showing means the Sparing tab is open.
        app.WaitForScreen("newButton");
        return app;
    }

    internal static void Next(TestApp app, string expect)
    {
        // Fails through WaitForScreen if the expected page does not show within its timeout.
        app.Steps("tap Volgende");
        app.WaitForScreen(expect);
    }

    /// <summary>The worksheet's stored rows: (worksheet, transits, units, pictures, item lines).</summary>
    internal static (FSWorksheet sheet, List<TransitInput> transits, List<UnitInput> units, List<TransitPicture> pictures, List<FSWItemLine> items) Stored(TestApp app) =>
        app.Host.Loop.Invoke(() =>
        {
            // Runs on the host loop through Loop.Invoke, as App.Database is the app's own
            // connection.
            var db = App.Database.Connection;
            // Single requires exactly one worksheet on the phone, the one OpenTransitTab added.
            var sheet = db.Query<FSWorksheet>("SELECT * FROM FSWorksheet").Single();
            // Transits are filtered by the worksheet's LocalGuid; units are not filtered at all
            // and pictures only by a non-empty GuidReference.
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
        // The plan picked here becomes the transit's floor and its marker's plan id, 1 for Begane
        // grond.
        app.Steps("tap \"Begane grond\"");
        Next(app, "pageTitleLabel \"Begane grond\"");
        // Places the marker on the plan at that point.
        app.Steps("tap crosshairZoomContainer at 150,100");
        Next(app, "Code scannen");
        app.Steps("tap \"Code scannen\"");
        app.WaitForScreen("scanner");
        app.Steps("scan " + code);
        // The scanned code shows in codeTextLabel once taken; a refused code shows an alert
        // instead.
        app.WaitForScreen("codeTextLabel \"" + code + "\"");
        Next(app, "Foto voor maken");
        // The BEFORE photo; J18 finds it stored with Document_Type BEFORE.
        app.Steps("tap \"Foto voor maken\"", "photo " + Photo);
        app.WaitForScreen("transitImageView");
        Next(app, "Sparingnummer");
        app.Steps("type questionInput 4");
        Next(app, "Verdieping");
        Next(app, "Ruimte");
        app.Steps("type questionInput Meterkast");
        Next(app, "Indicatie");
        // The answer Kabel is stored as the transit's Indication "K".
        app.Steps("select picker Kabel");
        Next(app, "Bouwdeel");
        Next(app, "Brandweerstand");
        app.Steps("select picker EI 30");
        Next(app, "Wand");
        app.Steps("select picker Wand");
        Next(app, "Gipsplaat");
        app.Steps("select picker Gipsplaat");
        // Ends on the units page, ready for AddCableUnit or other unit steps.
        Next(app, "Nieuwe unit toevoegen");
    }

    /// <summary>On the units page: a cable unit (U-KABEL30, and its base unit U-BASIS) through the unit wizard.</summary>
    internal static void AddCableUnit(TestApp app, int quantity)
    {
        // The unit wizard asks what passes through the transit; Kabels leads straight to the
        // amount.
        app.Steps("tap addButton");
        app.WaitForScreen("Wat gaat er door de sparing?");
        app.Steps("select picker Kabels");
        Next(app, "amountEntry");
        app.Steps("type amountEntry " + quantity, "tap Opslaan");
        // U-KABEL30 is listed, and the wizard also adds the base unit U-BASIS with quantity 1.
        app.WaitForScreen("codeLabel \"U-KABEL30\"");
    }

    /// <summary>The stored units of the worksheet's transit with that code, once the condition holds.</summary>
    internal static List<UnitInput> StoredUnits(TestApp app, string code, Func<List<UnitInput>, bool> until)
    {
        List<UnitInput> units = null;
        // The query runs inside the WaitFor condition, so units holds the last read even when the
        // wait times out and the caller's asserts report it; rows are ordered by UnitPriceCode.
        app.Host.WaitFor(() => until(units = App.Database.Connection.Query<UnitInput>("SELECT * FROM UnitInput WHERE Transit_Code = ? ORDER BY UnitPriceCode", code)), 10000);
        return units;
    }

    /// <summary>
    /// Scans an existing transit on the Transit tab, opens it in the wizard with Wijzigen and steps to
    /// its surcharge page, then on through the pages given.
    /// </summary>
    internal static void EditToSurcharges(TestApp app, string code, params string[] nextPages)
    {
        // An existing transit is found by scanning its code, which opens its TransitPage with
        // editButton.
        app.Steps("tap searchButton", "answer Code scannen");
        app.WaitForScreen("scanner");
        app.Steps("scan " + code);
        app.WaitForScreen("editButton");
        app.Steps("tap editButton");
        app.WaitForScreen("pageTitleLabel \"Begane grond\"");
        // The fixed pages from the plan page up to Toeslag; nextPages continues past the surcharge
        // page.
        foreach (var page in new[] { "Foto voor maken", "Sparingnummer", "Verdieping", "Ruimte", "Indicatie", "Bouwdeel", "Brandweerstand",
                     "Constructie categorie", "questionTitle \"Constructie\"", "label \"Units\"", "Toeslag" }.Concat(nextPages))
            Next(app, page);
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
        // A finished transit shows as "code | reference | room | floor" on the Sparing tab.
        app.WaitForScreen("\"Q-NEW-001 | 4 | Meterkast | Begane grond\"");
        // Waits for the app's background work so the rows read below are complete.
        app.Host.WaitForIdle();

        var (sheet, transits, units, pictures, items) = Stored(app);
        var transit = Assert.Single(transits);
        // Kabel is stored as Indication "K".
        Assert.Equal(("Q-NEW-001", "4", "Begane grond", "Meterkast", "K", "Afgekit"), (transit.Code, transit.Reference, transit.Floor, transit.Room, transit.Indication, transit.Comment));
        Assert.Equal(("EI 30", "Wand", "Gipsplaat"), (transit.Fire_Retardancy_Factor, transit.Construction_Category, transit.Construction));
        Assert.Equal(TransitStatus.Finished, transit.Status);
        Assert.Equal(new[] { ("U-BASIS", 1m), ("U-KABEL30", 2m) }, units.Where(u => u.GuidReference == transit.LocalGuid).OrderBy(u => u.UnitPriceCode).Select(u => (u.UnitPriceCode, u.Quantity)));
        // Every stored unit is Finished, as the transit was finished with Ja.
        Assert.All(units, u => Assert.True(u.Finished));
        Assert.Equal(new[] { "AFTER", "BEFORE" }, pictures.Where(p => p.GuidReference == transit.LocalGuid).Select(p => p.Document_Type).OrderBy(x => x));
        // Each picture file exists under the location's folder in the cache.
        Assert.All(pictures, p => Assert.True(File.Exists(Path.Combine(app.DataFolder, "files", "AlbelioCache", "SL00001", p.File)), p.File));
        var marker = app.Host.Loop.Invoke(() => Mobile.Repositories.MarkerRepository.FindByCode("Q-NEW-001"));
        // Stored in progress on the location page, written again as full when the transit is finished.
        Assert.Equal((transit.LocalGuid, 1, MarkerState.full), (marker.GuidReference, marker.Plan_Id, marker.MarkerState));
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
        // Answering Nee to the Help question opens the help wizard.
        app.Steps("tap Help", "answer Nee");
        app.WaitForScreen("== HelpWizardPage");
        app.Steps("tap Anders");
        app.WaitForScreen("== NewUnitHelpPage");
        // Types 2 into the field labelled "Aantal units".
        app.Steps("type \"Aantal units\" 2", "tap Opslaan");
        app.WaitForScreen("codeLabel \"U-OVERIG\"");

        // Edit its amount, then add a unit through the wizard (which saves the worksheet).
        app.Steps("tap amountLabel");
        app.WaitForScreen("== SolutionEditPage");
        app.Steps("type amountEntry 3", "tap Opslaan");
        // The new amount 3 shows on the row, and is stored as 3 for U-OVERIG below.
        app.WaitForScreen("amountLabel \"3\"");
        AddCableUnit(app, 2);

        // Remove the first row, the base unit.
        app.Steps("tap removeImageButton", "answer Ja");
        // Waits until only two units remain for Q-NEW-019, i.e. until U-BASIS is gone.
        var units = StoredUnits(app, "Q-NEW-019", u => u.Count == 2);
        Assert.Equal(new[] { ("U-KABEL30", 2m), ("U-OVERIG", 3m) }, units.Select(u => (u.UnitPriceCode, u.Quantity)));
        // units[1] is U-OVERIG because the rows are ordered by UnitPriceCode.
        Assert.Equal("OVERIG", units[1].Solution_Type);
        Assert.DoesNotContain("U-BASIS", app.Show());
    }

    [Fact]
    public void J20_SurchargesAreStoredAsToeslagUnitsAndRemovedAgain()
    {
        // A1001 comes from the server with a surcharge.
        using var app = OpenTransitTab(seed: store => store.FindLocation("SL00001").Transits.Single(t => t.Transit.Code == "A1001").UnitsDefs.Add(new ApiUnitsDef
        {
            Key = "UnitDef;SL00001-A1001-20000", Last_Line_No = 20000, Transit_Code = "A1001", Service_Order_No = "SO26001", UnitPriceCode = "T-SPOED", Unit_Type = "TOESLAG",
            Quantity = 1, Status = "N", Solution_Code = "TOESLAG-01", Pricebook_code = "SOLRIMEX", Pricebook_index_date = new DateTime(2026, 1, 1), Unit_description = "Spoedtoeslag"
        }));
        NewTransitToUnits(app, "Q-NEW-020");
        AddCableUnit(app, 1);
        Next(app, "Nieuwe toeslag toevoegen");
        app.Steps("tap addButton");
        // T-HOOGTE is offered on the surcharge page; answering 3 with pressButton sets its
        // quantity.
        app.WaitForScreen("T-HOOGTE");
        app.Steps("tap pressButton", "answer 3");
        app.WaitForScreen("codeLabel \"T-HOOGTE\"");
        Next(app, "Opmerking");
        // Three units: U-BASIS, U-KABEL30 and the surcharge, which is new with status N.
        var surcharge = Assert.Single(StoredUnits(app, "Q-NEW-020", u => u.Count == 3), u => u.Unit_Type == "TOESLAG");
        Assert.Equal(("T-HOOGTE", 3m, "N"), (surcharge.UnitPriceCode, surcharge.Quantity, surcharge.Status));

        // A stored surcharge's status, and a new one given a status before it is stored, are both stored.
        app.Steps("tap Vorige", "tap pressButton", "answer Materiaal ontbreekt", "tap addButton");
        app.WaitForScreen("T-SPOED");
        // pressButton#2 is the second row's button, the new T-SPOED; first its quantity, then its
        // status.
        app.Steps("tap pressButton#2", "answer 1");
        app.WaitForScreen("codeLabel \"T-SPOED\"");
        app.Steps("tap pressButton#2", "answer Reparatie");
        Next(app, "Opmerking");
        // The stored statuses follow the answers: M for T-HOOGTE and R for T-SPOED.
        Assert.Equal(new[] { ("T-HOOGTE", "M"), ("T-SPOED", "R") },
            StoredUnits(app, "Q-NEW-020", u => u.Count == 4).Where(u => u.Unit_Type == "TOESLAG").Select(u => (u.UnitPriceCode, u.Status)));

        // Made on this device: removed outright.
        app.Steps("tap Vorige", "tap pressButton", "answer Verwijderen", "tap pressButton", "answer Verwijderen");
        Next(app, "Opmerking");
        // Two units are left, the base and the cable unit, with no TOESLAG among them.
        Assert.DoesNotContain(StoredUnits(app, "Q-NEW-020", u => u.Count == 2), u => u.Unit_Type == "TOESLAG");

        // From the server: kept with status V.
        app.Steps("tap \"Terug naar sparing\"");
        EditToSurcharges(app, "A1001");
        app.WaitForScreen("codeLabel \"T-SPOED\"");
        // Removing A1001's server surcharge keeps the row and sets its status to V.
        app.Steps("tap pressButton", "answer Verwijderen");
        Next(app, "Opmerking");
        Assert.Equal("V", StoredUnits(app, "A1001", u => u.Any(x => x.Status == "V")).Single(u => u.UnitPriceCode == "T-SPOED").Status);
    }

    /// <summary>
    /// The maintenance project, used for the take-over, maintenance and unusable-code tests.
    /// </summary>
    internal const string Maintenance = "SO26004 - Onderhoud sparingen kantoor Zuid";

    /// <summary>The stored transit with that code, with its units and pictures, once it is stored.</summary>
    internal static (TransitInput transit, List<UnitInput> units, List<TransitPicture> pictures) StoredTransit(TestApp app, string code)
    {
        TransitInput transit = null;
        // Waits up to 10 seconds for exactly one transit with that code; NotNull then fails if
        // none appeared.
        app.Host.WaitFor(() => (transit = App.Database.Connection.Query<TransitInput>("SELECT * FROM TransitInput WHERE Code = ?", code).SingleOrDefault()) != null, 10000);
        Assert.NotNull(transit);
        // Units and pictures are ordered so tests can compare them as sequences.
        return app.Host.Loop.Invoke(() => (transit,
            App.Database.Connection.Query<UnitInput>("SELECT * FROM UnitInput WHERE GuidReference = ? ORDER BY UnitPriceCode", transit.LocalGuid),
            App.Database.Connection.Query<TransitPicture>("SELECT * FROM TransitPicture WHERE GuidReference = ? ORDER BY Document_Type", transit.LocalGuid)));
    }

    /// <summary>From the TransitPage of an existing transit: Wijzigen, and back to the worksheet from the wizard.</summary>
    internal static void EditAndSave(TestApp app, string row)
    {
        app.WaitForScreen("editButton");
        app.Steps("tap editButton");
        // Any wizard page title will do; "Terug naar sparing" then returns to the worksheet,
        // storing the transit on it.
        app.WaitForScreen("pageTitleLabel");
        app.Steps("tap \"Terug naar sparing\"");
        app.WaitForScreen(row);
    }

    [Fact]
    public void J21_TransitPickedOnThePlanOpensInTheWizardAndIsStoredOnTheWorksheet()
    {
        using var app = OpenTransitTab();
        app.Steps("tap searchButton", "answer Aanwijzen op tekening");
        app.WaitForScreen("== MarkerFinderWebPage");
        app.Steps("tap \"Begane grond\"");
        // The plan's web view is loaded once its page shows.
        app.WaitForScreen("web planWebView = (page)");
        // Picks A1001's marker on the plan; Ok opens it.
        app.Steps("tap single_transit=A1001", "answer Ok");
        EditAndSave(app, "\"A1001 | 1 | Meterkast | Begane grond\"");

        var (transit, units, pictures) = StoredTransit(app, "A1001");
        // A transit taken from the server keeps its order, Open status and server comment.
        Assert.Equal(("SO26001", TransitStatus.Open, "Nog afdichten"), (transit.Service_Order_No, transit.Status, transit.Comment));
        Assert.Equal("U-BASIS", Assert.Single(units).UnitPriceCode);
        // The server's BEFORE photo comes along under its own file name.
        Assert.Equal("A1001-before.jpg", Assert.Single(pictures).File);
    }

    [Fact]
    public void J21_AdvancedSearchFiltersTheLocationsTransitsAndOpensThePickedOne()
    {
        using var app = OpenTransitTab();
        app.Steps("tap searchButton", "answer Geavanceerd");
        app.WaitForScreen("== SearchOpenTransitsPage");
        // Adds a Ruimte filter and types Meterkast into its row [0], leaving A1001 and not A1002.
        app.Steps("tap iconPlusImage", "answer Ruimte", "type \"[0]\" Meterkast");
        var found = app.WaitForScreen("[0] A1001 | 1 | Meterkast");
        Assert.DoesNotContain("A1002", found);
        app.Steps("pick facilitiesListView 0");
        EditAndSave(app, "\"A1001 | 1 | Meterkast | Begane grond\"");
        Assert.Equal("SO26001", StoredTransit(app, "A1001").transit.Service_Order_No);
    }

    [Fact]
    public void J22_CopyOfATransitIsStoredUnderItsNewCode()
    {
        using var app = OpenTransitTab();
        // A copy starts from scanning the source transit A1002.
        app.Steps("tap copyButton", "answer Code scannen");
        app.WaitForScreen("scanner");
        app.Steps("scan A1002");
        app.WaitForScreen("pageTitleLabel \"Begane grond\"");
        // The copy needs its own marker position and a new code before it is stored.
        app.Steps("tap crosshairZoomContainer at 100,100");
        Next(app, "Code scannen");
        app.Steps("tap \"Code scannen\"");
        app.WaitForScreen("scanner");
        app.Steps("scan Q-COPY-022");
        app.WaitForScreen("codeTextLabel \"Q-COPY-022\"");
        app.Steps("tap \"Terug naar sparing\"");
        app.WaitForScreen("\"Q-COPY-022 | 2 | Gang | Begane grond\"");

        var (transit, units, _) = StoredTransit(app, "Q-COPY-022");
        // The copy keeps the fire resistance and construction of A1002 and is stored as Concept.
        Assert.Equal(("EI 30", "Gipsplaat", TransitStatus.Concept), (transit.Fire_Retardancy_Factor, transit.Construction, transit.Status));
        var unit = Assert.Single(units);
        // A1002's unit U-BUIS50 with quantity 2 is copied and marked as the original unit of the
        // copy.
        Assert.Equal(("U-BUIS50", 2m, Copy_Status.Original_Unit_of_Copy), (unit.UnitPriceCode, unit.Quantity, unit.Copy_Status));
        var marker = app.Host.Loop.Invoke(() => Mobile.Repositories.MarkerRepository.FindByGuid(transit.LocalGuid));
        Assert.Equal(("Q-COPY-022", 1), (marker.TransitCode, marker.Plan_Id));
    }

    [Fact]
    public void J23_SurveyTransitIsTakenOverWithItsPhotoAndReviewedUnits()
    {
        using var app = OpenTransitTab(Maintenance);
        // The survey transit is found by its reference number 11, and its details page shows its
        // room Archief.
        app.Steps("tap newButton", "answer Overnemen uit opname", "answer Sparingnummer invoeren", "answer 11");
        app.WaitForScreen("\"Archief\"");
        app.Steps("tap editButton");
        app.WaitForScreen("Code scannen");
        app.Steps("tap \"Code scannen\"");
        app.WaitForScreen("scanner");
        app.Steps("scan Q-TAKE-023");
        app.WaitForScreen("codeTextLabel \"Q-TAKE-023\"");
        // The transit's photo from the survey is already present, so the photo page shows it.
        Next(app, "transitImageView");
        foreach (var page in new[] { "Sparingnummer", "Verdieping", "Ruimte", "Brandweerstand" })
            Next(app, page);
        app.Steps("select picker EI 30");
        Next(app, "Wand");
        app.Steps("select picker Wand");
        Next(app, "Gipsplaat");
        app.Steps("select picker Gipsplaat");
        Next(app, "Nieuwe unit toevoegen");
        app.Steps("tap addButton");
        app.WaitForScreen("Wat gaat er door de sparing?");
        app.Steps("select picker Kunststof buis");
        Next(app, "Diameter van de buis?");
        app.Steps("select picker Tot 50 mm");
        Next(app, "amountEntry");
        app.Steps("type amountEntry 3", "tap Opslaan");
        app.WaitForScreen("codeLabel \"U-BUIS50\"");
        // The base unit the wizard added is not reviewed yet: the page holds until it is.
        app.Steps("tap Volgende");
        Assert.DoesNotContain("Nieuwe toeslag toevoegen", app.Show());
        // Approving the base unit lets the units page move on.
        app.Steps("tap okImageButton");
        Next(app, "Nieuwe toeslag toevoegen");
        app.Steps("tap \"Terug naar sparing\"");
        app.WaitForScreen("\"Q-TAKE-023 | 11 | Archief | Kelder\"");

        var (transit, units, pictures) = StoredTransit(app, "Q-TAKE-023");
        // Original_Code keeps the survey transit's code S2001.
        Assert.Equal(("S2001", 0, "Gipsplaat"), (transit.Original_Code, transit.Transit_Type, transit.Construction));
        // The base unit ends up Deleted and U-BUIS50 UPDATED with quantity 3.
        Assert.Equal(new[] { ("U-BASIS", 1m, Copy_Status.Deleted), ("U-BUIS50", 3m, Copy_Status.UPDATED) }, units.Select(u => (u.UnitPriceCode, u.Quantity, u.Copy_Status)));
        // Only the survey's BEFORE photo comes along, under its own file name.
        Assert.Equal(("BEFORE", "S2001-before.jpg"), (Assert.Single(pictures).Document_Type, pictures[0].File));
    }

    [Fact]
    public void J24_MaintenanceTransitIsClosedOnlyWithAPositivePhoto()
    {
        using var app = OpenTransitTab(Maintenance);
        // openButton lists the maintenance order's open transits, with B2001 as row [0].
        app.Steps("tap openButton");
        app.WaitForScreen("[0] B2001");
        app.Steps("pick facilitiesListView 0");
        app.WaitForScreen("Goedkeuren");
        // Without a POSITIVE photo the save does nothing.
        app.Steps("tap Opslaan");
        Assert.Contains("Goedkeuren", app.Show());
        // Goedkeuren asks for a photo; it is stored as POSITIVE.
        app.Steps("tap Goedkeuren", "tap \"Foto maken\"", "photo " + Photo);
        app.WaitForScreen("transitImageView");
        app.Steps("tap Opslaan");
        app.WaitForScreen("\"B2001 | 1 | Technische ruimte | Kelder\"");

        var (transit, units, pictures) = StoredTransit(app, "B2001");
        // The finished maintenance transit carries OrderType ONDERHOUD.
        Assert.Equal((TransitStatus.Finished, "ONDERHOUD"), (transit.Status, transit.OrderType));
        Assert.True(Assert.Single(units).Finished);
        Assert.Equal("POSITIVE", Assert.Single(pictures).Document_Type);
    }

    [Fact]
    public void J25_TransitIsRemovedFromTheWorksheetWithItsUnitsAndPictures()
    {
        using var app = OpenTransitTab();
        app.Steps("tap searchButton", "answer Code scannen");
        app.WaitForScreen("scanner");
        app.Steps("scan A1001");
        EditAndSave(app, "\"A1001 | 1 | Meterkast | Begane grond\"");
        var (transit, _, _) = StoredTransit(app, "A1001");

        // Two Ja answers confirm the removal.
        app.Steps("tap A1001", "answer Verwijderen", "answer Ja", "answer Ja");
        app.Host.WaitFor(() => !app.Show().Contains("A1001 |"));
        // TransitInput and UnitInput are counted over all rows, pictures only for this transit;
        // the sum must be 0.
        var left = app.Host.Loop.Invoke(() => App.Database.Connection.ExecuteScalar<int>(
            "SELECT (SELECT count(*) FROM TransitInput) + (SELECT count(*) FROM UnitInput) + (SELECT count(*) FROM TransitPicture WHERE GuidReference = ?)", transit.LocalGuid));
        Assert.Equal(0, left);
    }
}
