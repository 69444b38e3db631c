/*
 * Exercises the Survey workspace end to end: adding a location, creating a survey worksheet on it,
 * adding, opening, copying and removing survey lines, and sending or deleting the worksheet. The
 * helpers build on each other: OpenWithLocation adds SL00001 through the location search,
 * NewSurvey creates a worksheet on it, and AddLine uses PlaceAndPhotograph to walk the line
 * wizard. Db runs a query on the app's SQLite connection through the host's loop and hands the
 * result back, so stored rows on the phone are read there, while server effects are read from
 * Store under its Sync lock.
 */
using Albelio.Solrimex.Api;
using Albelio.Solrimex.Mobile.Models;
using Microsoft.Maui.Controls;
using SQLite;
using MobileApp = Albelio.Solrimex.MobileMaui.App;

namespace Albelio.Solrimex.Tests;

/// <summary>J33–J36: the Survey ("Opname") tile, its worksheets, lines and their send.</summary>
public class SurveyTests
{
    /// <summary>
    /// The "photo " prefix makes this a complete host command that can be passed straight to Steps.
    /// </summary>
    private static readonly string Photo = "photo " + Path.Combine(AppContext.BaseDirectory, "data", "survey.jpg");

    /// <summary>
    /// The query runs inside Loop.Invoke, so it reaches the app's database on the app's loop, and
    /// its result is returned to the test.
    /// </summary>
    private static T Db<T>(TestApp app, Func<SQLiteConnection, T> query) => app.Host.Loop.Invoke(() => query(MobileApp.Database.Connection));

    private static List<SurveyLine> Lines(TestApp app) => Db(app, c => c.Table<SurveyLine>().ToList());

    /// <summary>The Survey tile, then SL00001 added on the Locations tab through the search.</summary>
    private static void OpenWithLocation(TestApp app)
    {
        app.OpenWorkspace("Opname", "SurveyDashboardPage");
        // The search lists nothing until text is typed; "SL0" is enough to bring up SL00001 as row
        // [0].
        app.Steps("tap Locaties", "tap useButton", "answer Locatie zoeken", "type searchEntry SL0");
        app.WaitForScreen("[0] SL00001");
        // Answering Ja adds the picked location and starts a sync, so the dashboard is awaited
        // again below before the survey is created.
        app.Steps("pick 0", "tap Ok", "answer Ja", "wait");
        app.WaitForScreen("== SurveyDashboardPage");
    }

    private static void NewSurvey(TestApp app)
    {
        OpenWithLocation(app);
        app.Steps("tap newButton");
        app.WaitForScreen("Opname SL00001");
    }

    /// <summary>From a survey line's plan step (plan chosen or kept): a spot on the plan, then to the photo and take it.</summary>
    private static void PlaceAndPhotograph(TestApp app, string reference)
    {
        // The tap position places the line's spot on the chosen plan; it is stored as a Marker
        // with that plan's id.
        app.Steps("tap crosshairZoomContainer at 200,300", "tap nextButton");
        app.WaitForScreen("Sparingnummer");
        app.Steps($"type questionInput {reference}", "tap nextButton", "tap button");
        // The "Foto maken" sheet shows only in some flows, so the extra-photo answer is given only
        // when it is on screen.
        if (app.Show().Contains("sheet \"Foto maken\""))
            app.Steps("answer Extra foto toevoegen");
        app.Steps(Photo, "wait");
    }

    /// <summary>Add on the worksheet page: a line on the plan with a photo, category, construction and a unit.</summary>
    private static void AddLine(TestApp app, string reference)
    {
        app.Steps("tap newButton");
        app.WaitForScreen("tap \"Begane grond\"");
        app.Steps("tap Begane grond", "tap nextButton");
        app.WaitForScreen("pageTitleLabel \"Begane grond\"");
        PlaceAndPhotograph(app, reference);
        // Steps through category (EI 30) and construction (Gipsplaat) to the units page, where
        // addButton opens the unit wizard.
        app.Steps("tap nextButton", "select picker EI 30", "tap nextButton", "select picker Gipsplaat", "tap nextButton", "tap addButton");
        app.WaitForScreen("== UnitWizardPage");
        app.Steps("select picker Kabels", "tap nextButton");
        app.WaitForScreen("amountEntry");
        app.Steps("type amountEntry 2", "tap saveButton");
        // Saving the unit wizard's amount of 2 lists U-KABEL30; the base unit U-BASIS with
        // quantity 1 is stored alongside it.
        app.WaitForScreen("U-KABEL30");
        app.Steps("tap saveButton");
        app.WaitForScreen("== SurveyWorksheetPage");
    }

    [Fact]
    public void SurveyTileSyncsTheSurveyDataAndTheLocationsAddedToIt()
    {
        using var app = TestApp.Start();
        app.OpenWorkspace("Opname", "SurveyDashboardPage");
        lock (app.Store.Sync)
        {
            var d = app.Store.Data;
            // Each survey table's row count on the phone must equal the seeded server list's
            // count, so the tile's sync fetched all four kinds completely.
            Assert.Equal((d.Options.Count, d.TextValues.Count, d.Solutions.Count, d.InspectionCategories.Count),
                Db(app, c => (c.Table<Option>().Count(), c.Table<TextValue>().Count(), c.Table<Solution>().Count(), c.Table<InspectionCategory>().Count())));
        }
        // The sync also leaves a SQLite file in the app's cache folder under the data folder.
        Assert.True(File.Exists(Path.Combine(app.DataFolder, "files", "AlbelioCache", "solrimex_20260101.sqlite")));

        // No location yet: a survey can't be added.
        app.Steps("tap newButton");
        // With no location on the phone, newButton only shows this alert and adds no worksheet.
        app.WaitForScreen("alert \"Locaties\" \"Nieuwe locatie toevoegen\"");
        app.Steps("answer Ok");

        // After the app slept and resumed, the picked location starts one sync, not one per resume.
        app.Steps("sleep", "resume");
        // Counts how often the window's page becomes a NavigationPage rooted at SyncSurveyPage;
        // the handler is attached on the host loop, where the window lives.
        var syncPages = 0;
        app.Host.Loop.Invoke(() => app.Host.Window.PropertyChanged += (_, e) => { if (e.PropertyName == "Page" && app.Host.Window.Page is NavigationPage { RootPage: Mobile.Pages.Survey.SyncSurveyPage }) syncPages++; });
        app.Steps("tap Locaties", "tap useButton", "answer Locatie zoeken", "type searchEntry SL0");
        app.WaitForScreen("[0] SL00001");
        app.Steps("pick 0", "tap Ok", "answer Ja", "wait");
        app.WaitForScreen("== SurveyDashboardPage");
        // One sync page after the pick; a larger count means the sleep and resume made the sync
        // start more than once.
        Assert.Equal(1, syncPages);
        Assert.True(Db(app, c => c.Table<ServiceLocation>().Single(x => x.No == "SL00001").ManuelAdded));
        // The location's transits A1001 to A1003 are stored with it, ordered by code for a stable
        // comparison.
        Assert.Equal(new[] { "A1001", "A1002", "A1003" }, Db(app, c => c.Table<TransitDef>().Select(x => x.Code).OrderBy(x => x).ToArray()));

        // A later sync fetches the added location again.
        lock (app.Store.Sync)
        {
            // Changed under the lock while the server may be serving requests; the sync below must
            // fetch A1004 because SL00001 was added to the phone.
            var location = app.Store.Data.ServiceLocations.Single(x => x.ServiceLocation.No == "SL00001");
            location.Transits.Add(new ApiTransitDefFull { Transit = new ApiTransitDef { Code = "A1004", Location_code = "SL00001", Key = "TransitDef;SL00001-A1004" }, UnitsDefs = new(), Pictures = new() });
        }
        app.Steps("tap syncButton", "wait");
        app.WaitForScreen("== SurveyDashboardPage");
        Assert.Contains("A1004", Db(app, c => c.Table<TransitDef>().Select(x => x.Code).ToList()));
    }

    [Fact]
    public void AddingASurveyStoresItForTheLocationAndOpensIt()
    {
        using var app = TestApp.Start();
        NewSurvey(app);
        var sheet = Db(app, c => c.Table<FSWorksheet>().Single());
        // The new worksheet takes the location's code and description, and the price book's code
        // and index date from the seed.
        Assert.Equal((WorksheetType.Survey, "SL00001", "Kantoor Noord", "SOLRIMEX", new DateTime(2026, 1, 1)),
            (sheet.WorksheetType, sheet.LocationCode, sheet.Description, sheet.Price_Book_Code, sheet.Price_Book_Index_Date));
        Assert.False(string.IsNullOrEmpty(sheet.LocalGuid));
        // The worksheet already counts as Synchronized right after it is added.
        Assert.Equal(LocalRecordStatus.Synchronized, sheet.RecordStatus);

        app.Steps("tap closeButton");
        app.WaitForScreen("SL00001 | Kantoor Noord");
    }

    [Fact]
    public void AddingASurveyNeedsASurveyWizard()
    {
        // With Survey false on every price book there is no survey wizard to choose.
        using var app = TestApp.Start(seed: s => s.Data.PriceBooks.ForEach(b => b.Survey = false));
        app.OpenWorkspace("Opname", "SurveyDashboardPage");
        app.Steps("tap newButton");
        app.WaitForScreen("Er is geen opname wizard beschikbaar");
        // The refusal stores no worksheet.
        Assert.Empty(Db(app, c => c.Table<FSWorksheet>().ToList()));
    }

    [Fact]
    public void SurveyLinesAreAddedOpenedCopiedAndRemoved()
    {
        using var app = TestApp.Start();
        NewSurvey(app);
        var sheet = Db(app, c => c.Table<FSWorksheet>().Single());

        AddLine(app, "17");
        var line = Lines(app).Single();
        // GuidReference ties the line to its worksheet's LocalGuid; Floor_plan "1" is the plan
        // picked as Begane grond.
        Assert.Equal((sheet.LocalGuid, "17", "1", "EI 30", "Gipsplaat"), (line.GuidReference, line.Reference, line.Floor_plan, line.Fire_Retardancy_Factor, line.Construction));
        // The wizard's two units: U-BASIS with 1 and U-KABEL30 with the 2 typed in, ordered by
        // code.
        Assert.Equal(new[] { ("U-BASIS", 1m), ("U-KABEL30", 2m) },
            Db(app, c => c.Table<UnitInput>().Where(x => x.GuidReference == line.LocalGuid).ToList()).Select(x => (x.UnitPriceCode, x.Quantity)).OrderBy(x => x.UnitPriceCode));
        var picture = Db(app, c => c.Table<TransitPicture>().Single(x => x.GuidReference == line.LocalGuid));
        // Photos are stored in the cache folder under the location's code, named by the picture
        // row's File.
        Assert.True(File.Exists(Path.Combine(app.DataFolder, "files", "AlbelioCache", "SL00001", picture.File)));
        Assert.Equal(1, Db(app, c => c.Table<Marker>().Single(x => x.GuidReference == line.LocalGuid)).Plan_Id);

        // Open: a new number and an extra photo are stored on the same line.
        app.Steps("pick 0", "answer Open");
        app.WaitForScreen("pageTitleLabel \"Begane grond\"");
        app.Steps("tap nextButton");
        app.WaitForScreen("Sparingnummer");
        app.Steps("type questionInput 18", "tap nextButton", "tap button", "answer Extra foto toevoegen", Photo, "wait", "tap saveButton");
        app.WaitForScreen("| EI 30 | 18");
        Assert.Equal("18", Lines(app).Single().Reference);
        // Two pictures now hang on the same LocalGuid: the first photo and the extra one.
        Assert.Equal(2, Db(app, c => c.Table<TransitPicture>().Count(x => x.GuidReference == line.LocalGuid)));

        // Copy the last line: a new code with the original's units.
        app.Steps("tap copyButton", "answer Kopieren van laatst ingevoerde");
        app.WaitForScreen("pageTitleLabel \"Begane grond\"");
        PlaceAndPhotograph(app, "19");
        app.Steps("tap saveButton");
        app.WaitForScreen("| EI 30 | 19");
        // The copy is found as the only line whose Code differs from the original's; its
        // Original_Code points back to that code.
        var copy = Lines(app).Single(x => x.Code != line.Code);
        Assert.Equal((line.Code, sheet.LocalGuid), (copy.Original_Code, copy.GuidReference));
        // The copy carries both of the original's units, U-BASIS and U-KABEL30.
        Assert.Equal(2, Db(app, c => c.Table<UnitInput>().Count(x => x.GuidReference == copy.LocalGuid)));

        // Remove the copy, with its units, photo and marker.
        app.Steps("pick 1", "answer Verwijderen", "answer Ja");
        app.WaitForScreen("== SurveyWorksheetPage");
        Assert.Equal(line.Code, Lines(app).Single().Code);
        // Summed counts must be 0: no unit, picture or marker of the copy remains.
        Assert.Equal(0, Db(app, c => c.Table<UnitInput>().Count(x => x.GuidReference == copy.LocalGuid)
            + c.Table<TransitPicture>().Count(x => x.GuidReference == copy.LocalGuid) + c.Table<Marker>().Count(x => x.GuidReference == copy.LocalGuid)));
        Assert.DoesNotContain("| 19", app.Show());
    }

    [Fact]
    public void SurveyLinesCopyALocationTransitFoundByCodeOrSearch()
    {
        using var app = TestApp.Start();
        NewSurvey(app);

        // An unknown code raises the Sparing alert, and nothing is copied.
        app.Steps("tap copyButton", "answer Code invoeren", "answer A9999");
        app.WaitForScreen("alert \"Sparing\"");
        app.Steps("answer Ok");

        // Search for all transits (the filter's row entry is typed into as a finger would).
        app.Steps("tap copyButton", "answer Zoeken");
        app.WaitForScreen("== SearchOpenTransitsPage");
        app.Steps("tap iconPlusImage", "answer QR-code");
        // The Text is set on the only Entry of the topmost modal page; Single fails if the filter
        // row has none or several.
        app.Host.Loop.Invoke(() => Application.Current.Windows[0].Navigation.ModalStack.Last().GetVisualTreeDescendants().OfType<Entry>().Single().Text = "A1002");
        app.WaitForScreen("A1002");
        app.Steps("pick facilitiesListView 0");
        app.WaitForScreen("pageTitleLabel \"Begane grond\"");
        PlaceAndPhotograph(app, "2");
        app.Steps("tap nextButton");
        app.WaitForScreen("picker picker [] = \"EI 30\"");
        app.Steps("tap nextButton");
        app.WaitForScreen("picker picker [] = \"Gipsplaat\"");
        app.Steps("tap saveButton");
        app.WaitForScreen("== SurveyWorksheetPage");
        var line = Lines(app).Single();
        // The new line gets its own OP code, not the code A1002 it was copied from.
        Assert.StartsWith("OP", line.Code);
        // Only A1002's unit, U-BUIS50, is copied to the line.
        Assert.Equal(new[] { "U-BUIS50" }, Db(app, c => c.Table<UnitInput>().Where(x => x.GuidReference == line.LocalGuid).ToList()).Select(x => x.UnitPriceCode));
    }

    [Fact]
    public void SendingASurveyUploadsItsPhotosAndRemovesItFromThePhone()
    {
        using var app = TestApp.Start();
        NewSurvey(app);
        AddLine(app, "17");
        var line = Lines(app).Single();
        var picture = Db(app, c => c.Table<TransitPicture>().Single(x => x.GuidReference == line.LocalGuid)).File;
        app.Steps("tap closeButton");
        app.WaitForScreen("syncWorksheet");
        // Ja confirms the send; the worksheet is uploaded with its lines and photos.
        app.Steps("tap syncWorksheet", "answer Ja", "wait");

        lock (app.Store.Sync)
        {
            var sent = Assert.Single(app.Store.Worksheets);
            // The server numbers the worksheet OP000001, the first in the seed.
            Assert.Equal(("OP000001", WorksheetType.Survey), (sent.WorkSheet.No, sent.WorkSheet.worksheetType));
            var transit = Assert.Single(sent.TransitInputs);
            // The line arrives with its 2 units and 1 photo.
            Assert.Equal((line.Code, "17", 2, 1), (transit.Transit.Code, transit.Transit.Reference, transit.UnitsInputs.Count, transit.Pictures.Count));
            Assert.Equal(1, transit.Marker.Plan_Id);
            // The photo is uploaded under its stored file name and the location code SL00001.
            Assert.Contains(app.Store.Uploads, u => u.FileName == picture && u.ServiceLocation == "SL00001");
        }
        // After a successful send the worksheet row is gone from the phone.
        Assert.Empty(Db(app, c => c.Table<FSWorksheet>().ToList()));
        Assert.DoesNotContain("syncWorksheet", app.Show());
        // The lines stay for the construction wizard to take over (J23).
        Assert.Single(Lines(app));
    }

    [Fact]
    public void ARefusedSurveyStaysAndADoubleTapDeletesIt()
    {
        using var app = TestApp.Start();
        NewSurvey(app);
        AddLine(app, "17");
        app.Steps("tap closeButton");
        app.WaitForScreen("syncWorksheet");
        lock (app.Store.Sync)
            app.Store.Data.ServiceLocations.Clear();
        app.Steps("tap syncWorksheet", "answer Ja", "wait");
        lock (app.Store.Sync)
            Assert.Single(app.Store.RefusedWorksheets);
        // A refused worksheet stays on the phone.
        Assert.Single(Db(app, c => c.Table<FSWorksheet>().ToList()));

        // The double tap on the location row asks to delete the worksheet.
        app.Steps("tap Kantoor Noord", "tap Kantoor Noord");
        app.WaitForScreen("alert \"Verwijderen\"");
        app.Steps("answer Ja", "wait");
        Assert.Empty(Db(app, c => c.Table<FSWorksheet>().ToList()));
        Assert.DoesNotContain("syncWorksheet", app.Show());
    }
}
