/*
 * Tests of the Inspection workspace that drive the app with text steps (tap, answer, scan, photo)
 * and then check the app's local database tables and the server's Store. Each test starts a
 * TestApp, seeding the Store first where a test needs it, and opens the Inspectie tile. The
 * helpers chain the shared flows: scanning a transit adds location SL00001 and waits for its sync,
 * and stepToApprove walks NewInspectionPage to the approve step according to whether a marker
 * exists. Database reads go through Host.Loop.Invoke, and the Store is read and changed only under
 * a lock on Store.Sync.
 */
using Albelio.Solrimex.Api;
using Albelio.Solrimex.ApiStandIn;
using Albelio.Solrimex.Mobile.Models;
using Albelio.Solrimex.MobileMaui;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;

namespace Albelio.Solrimex.Tests;

/// <summary>J27–J32: the Inspection tile (sync, locations, new inspections, the download queue, sending).</summary>
public class InspectionTests
{
    /// <summary>
    /// The JPEG handed to the camera by the "photo" step, read from the data folder beside the test
    /// binaries.
    /// </summary>
    private static readonly string Photo = Path.Combine(AppContext.BaseDirectory, "data", "inspectie.jpg");

    /// <summary>A1003 without its seeded marker, so an inspection of it places one.</summary>
    private static readonly Action<Store> a1003NotOnPlan = store =>
        store.Data.ServiceLocations[0].LocationComponents[0].Plans[0].Markers.RemoveAll(m => m.TransitCode == "A1003");

    /// <summary>
    /// The seed, when given, changes the server's Store before the app starts. The tile is then
    /// opened with InspectionsDashboard named as the page expected.
    /// </summary>
    private static TestApp startInspections(Action<Store> seed = null)
    {
        var app = TestApp.Start(seed: seed);
        app.OpenWorkspace("Inspectie", "InspectionsDashboard");
        return app;
    }

    /// <summary>
    /// Runs the query through Host.Loop.Invoke, so it runs on the app's loop rather than on the
    /// test thread.
    /// </summary>
    private static List<T> table<T>(TestApp app) where T : new() =>
        app.Host.Loop.Invoke(() => App.Database.Connection.Table<T>().ToList());

    /// <summary>Waits until the location sync has stored SL00001's transits and shows the dashboard again.</summary>
    private static void waitForLocationSync(TestApp app, int transits = 3)
    {
        // The default of 3 is SL00001's seeded transits, A1001 to A1003. The refresh test waits
        // for 4 after adding A1009. WaitFor's result is asserted, so a sync that never reaches the
        // count fails here.
        Assert.True(app.Host.WaitFor(() => App.Database.Connection.Table<TransitDef>().Count() == transits));
        // The sync shows another page while it runs (the sleep test counts these page changes).
        // The dashboard showing again means the next step acts on it.
        app.WaitForScreen("== InspectionsDashboard");
    }

    /// <summary>Adds SL00001 in the Locations tab by scanning one of its transits.</summary>
    private static void addLocationByScan(TestApp app)
    {
        // useButton opens a sheet answered with Code scannen. Scanning A1002 finds SL00001, and
        // the sync then stores its three transits.
        app.Steps("tap Locaties", "tap useButton", "answer Code scannen", "scan A1002");
        waitForLocationSync(app);
    }

    /// <summary>Waits for NewInspectionPage to show its first step (its steps are built in the background).</summary>
    private static void waitForNewInspection(TestApp app) => app.WaitForScreen("label \"Foto's\"");

    /// <summary>From the scanned transit's NewInspectionPage to the approve step; the plan step is the
    /// stored marker's plan, the question to place one, answered No, or none where the location has no plan (null).</summary>
    private static void stepToApprove(TestApp app, bool? hasMarker)
    {
        // The page builds its steps in the background, so the first tap must wait for its Foto's
        // label.
        waitForNewInspection(app);
        // Two steps are passed before the plan step, whose form depends on hasMarker.
        app.Steps("tap nextButton", "tap nextButton");
        if (hasMarker == true)
        {
            // With a stored marker, the page shows that marker's plan, titled Begane grond, before
            // moving on.
            app.WaitForScreen("label pageTitleLabel \"Begane grond\"");
            app.Steps("tap nextButton");
        }
        else if (hasMarker == false)
            app.Steps("tap Nee");
        // Every branch ends on the step showing Inspectienummer, and its next button opens the
        // approve step.
        app.WaitForScreen("label \"Inspectienummer\"");
        app.Steps("tap nextButton");
    }

    /// <summary>Starts an inspection of A1003, which has no marker yet, places its marker on the plan
    /// and leaves the plan page with <paramref name="leaveWith"/>, on to the inspection number.</summary>
    private static TestApp inspectA1003PlacingItsMarker(string leaveWith)
    {
        // a1003NotOnPlan removes A1003's seeded marker, so the plan step asks whether to place
        // one, and Ja leads to TransitToPlanPage.
        var app = startInspections(a1003NotOnPlan);
        addLocationByScan(app);
        app.Steps("tap Inspecties", "tap useButton", "answer Code scannen", "scan A1003");
        waitForNewInspection(app);
        app.Steps("tap nextButton", "tap nextButton", "tap Ja");
        app.WaitForScreen("== TransitToPlanPage");
        // Picks the plan, moves on and taps the zoom container at 305,331 to place the crosshair.
        // The resulting marker is later expected within X 390 to 406 and Y 270 to 290.
        app.Steps("tap \"Begane grond\"", "tap nextButton", "tap crosshairZoomContainer at 305,331");
        // The page gets another size, as in split screen: the plan keeps the crosshair where it was placed.
        app.Host.Loop.Invoke(() => app.Host.TopPage.Layout(new Rect(0, 0, Host.AppHost.ScreenHeight, Host.AppHost.ScreenWidth)));
        // leaveWith is nextButton or saveButton, and the two tests using this helper check that
        // either way keeps the placed marker.
        app.Steps("tap " + leaveWith);
        app.WaitForScreen("label \"Inspectienummer\"");
        return app;
    }

    [Fact]
    public void OpeningInspectionsSyncsReferenceDataAndTheSyncButtonRefreshesAddedLocations()
    {
        using var app = startInspections();
        // Opening the tile alone syncs the reference data. The codes are ordered because the
        // table's row order is not part of the check.
        Assert.Equal(new[] { "AFWERK", "BRAND" }, table<InspectionCategory>(app).Select(c => c.Code).Order());
        Assert.NotEmpty(table<Option>(app));
        Assert.NotEmpty(table<TextValue>(app));
        Assert.NotEmpty(table<Solution>(app));
        addLocationByScan(app);

        // The Store is changed under Store.Sync, the same lock every read of it in these tests
        // takes.
        lock (app.Store.Sync)
        {
            app.Store.Data.InspectionCategories.Add(new ApiInspectionCategory { Code = "AKOEST", textvalue = "Akoestiek", Key = "InspectionCategory;AKOEST" });
            // A fourth transit for the already added SL00001, so only a refresh of the added
            // location can store it.
            app.Store.FindLocation("SL00001").Transits.Add(new ApiTransitDefFull
            {
                Transit = new ApiTransitDef { Code = "A1009", Key = "TransitDef;SL00001-A1009", Location_code = "SL00001", Reference = "9" },
                UnitsDefs = new(),
                Pictures = new()
            });
        }
        app.Steps("tap Synchroniseren");
        // Four transits after the refresh: the seeded three plus A1009.
        waitForLocationSync(app, 4);
        Assert.Contains(table<InspectionCategory>(app), c => c.Code == "AKOEST");
        // The refreshed location keeps its ManuelAdded mark.
        Assert.Contains(table<ServiceLocation>(app), l => l.No == "SL00001" && l.ManuelAdded);
    }

    [Fact]
    public void ALocationFoundBySearchIsSyncedAndListed()
    {
        using var app = startInspections();
        // Locatie zoeken opens the search page, and typing noord lists SL00001 by its name Kantoor
        // Noord.
        app.Steps("tap Locaties", "tap useButton", "answer Locatie zoeken");
        app.WaitForScreen("== FindServiceLocationPage");
        app.Steps("type searchEntry noord");
        app.WaitForScreen("[0] SL00001 | Voorbeeld Vastgoed BV | Kantoor Noord");
        // Picking the row, confirming with Ok and answering Ja adds the location and starts its
        // sync.
        app.Steps("pick 0", "tap Ok", "answer Ja");
        waitForLocationSync(app);

        app.Steps("tap Locaties");
        Assert.Contains("[0] SL00001 | Kantoor Noord | Stationsplein 1 | 1234 AB Exampletown", app.Show());
        Assert.Equal(new[] { "A1001", "A1002", "A1003" }, table<TransitDef>(app).Select(t => t.Code).Order());
        // Each of the three transits brings its seeded marker.
        Assert.Equal(3, table<Marker>(app).Count);
    }

    [Fact]
    public void AScannedTransitAddsItsLocationOnceEvenAfterSleepAndAnUnknownOneIsNotFound()
    {
        using var app = startInspections();
        app.Steps("tap Locaties", "tap useButton", "answer Code scannen", "scan B9999");
        // B9999 is not among the transits, so an alert reports it not found and no location is
        // stored.
        Assert.Contains("alert \"Sparing\" \"De sparing is niet gevonden.\"", app.WaitForScreen("alert"));
        app.Steps("answer Ok");
        Assert.Empty(table<ServiceLocation>(app));

        // After the app slept and resumed, the scanned location starts one sync, not one per resume.
        app.Steps("sleep", "resume");
        var syncPages = 0;
        // Counts changes of the window's Page after the resume. The handler is attached on the
        // host loop, the same loop the Store reads use.
        app.Host.Loop.Invoke(() => app.Host.Window.PropertyChanged += (_, e) => { if (e.PropertyName == "Page") syncPages++; });
        app.Steps("tap useButton", "answer Code scannen", "scan A1001");
        waitForLocationSync(app);
        // One page change: a sync started once per resume would change the page more than once.
        Assert.Equal(1, syncPages);
    }

    [Fact]
    public void ALocationShowsItsPlanWithMarkersAndRemovingItDropsItsTransits()
    {
        using var app = startInspections();
        addLocationByScan(app);
        // Aanwijzen op tekening opens the picked location's plans in a web page.
        app.Steps("tap Locaties", "pick locationsListView 0", "answer Aanwijzen op tekening");
        app.WaitForScreen("== MarkerFinderWebPage");
        app.Steps("tap \"Begane grond\"");
        Assert.Contains("web planWebView = (page)", app.Show());
        // The plan is an HTML source whose script data carries the image width and each marker's
        // transit code.
        var html = app.Host.Loop.Invoke(() => ((HtmlWebViewSource)((ContentPage)app.Host.TopPage).FindByName<WebView>("planWebView").Source).Html);
        Assert.Contains("imageWidth=800;", html);
        Assert.Contains("\"TransitCode\": \"A1001\"", html);

        app.Steps("tap Annuleren");
        app.WaitForScreen("== InspectionsDashboard");
        // Verwijderen removes the location, and its transits and units must go from the local
        // tables with it.
        app.Steps("pick locationsListView 0", "answer Verwijderen");
        Assert.DoesNotContain("[0]", app.Show());
        Assert.Empty(table<ServiceLocation>(app));
        Assert.Empty(table<TransitDef>(app));
        Assert.Empty(table<UnitDef>(app));
    }

    [Fact]
    public void ANewInspectionStoresItsLinePhotoAndTheMarkerPlacedOnThePlan()
    {
        // Leaves the plan with nextButton, then reports a deviation with a status, a comment and a
        // photo.
        using var app = inspectA1003PlacingItsMarker("nextButton");
        app.Steps("tap nextButton", "tap \"Afwijking melden\"", "select statusPicker Brandwerendheid", "type commentEditor Kit ontbreekt",
            "tap \"Foto maken\"", "photo " + Photo, "tap saveButton");
        app.WaitForScreen("[0] A1003 | 3 | Afwijking | BRAND");

        // The unsent line is the one with SyncStatus New. Its picture is found by the line's
        // LocalGuid, and the file is kept in the location's folder under AlbelioCache.
        var line = Assert.Single(table<InspectionLine>(app), l => l.SyncStatus == SyncStatus.New);
        Assert.Equal(("A1003", "SL00001", "Kit ontbreekt"), (line.Transit_Code, line.SL, line.Comment));
        var picture = Assert.Single(table<TransitPicture>(app), p => p.GuidReference == line.LocalGuid);
        Assert.Equal(line.Transit_Picture_File, picture.File);
        Assert.True(File.Exists(Path.Combine(app.DataFolder, "files", "AlbelioCache", "SL00001", picture.File)));
        var marker = Assert.Single(table<Marker>(app), m => m.TransitCode == "A1003");
        // The placed marker lies on plan 1, carries the deviation's state and waits to be sent as
        // Pending. Its position is checked as a range around the tapped point after the resize.
        Assert.Equal((1, MarkerState.Deviation, SyncStatus.Pending), (marker.Plan_Id, marker.MarkerState, marker.SyncStatus));
        Assert.InRange(marker.XPosition, 390, 406);
        Assert.InRange(marker.YPosition, 270, 290);
    }

    [Fact]
    public void TheMarkerPlacedOnThePlanIsKeptWithTheSaveButton()
    {
        using var app = inspectA1003PlacingItsMarker("saveButton");
        app.Steps("tap nextButton", "tap Goedkeuren", "tap \"Foto maken\"", "photo " + Photo, "tap saveButton");
        app.WaitForScreen("[0] A1003 | 3 | In orde");
        // Leaving the plan with saveButton still stores the marker on plan 1.
        Assert.Equal(1, Assert.Single(table<Marker>(app), m => m.TransitCode == "A1003").Plan_Id);
    }

    [Fact]
    public void AnInspectionCanStartFromAMarkerOnTheMap()
    {
        using var app = startInspections();
        addLocationByScan(app);
        app.Steps("tap useButton", "answer Aanwijzen op tekening");
        app.WaitForScreen("== MarkerFinderWebPage");
        // The list of grouped transits closed without a choice: a later tap on a transit still asks.
        app.Steps("tap \"Begane grond\"", "tap multiple_transits=A1001_A1002");
        // A tap on grouped transits opens ShowMarkersPage, and cancelling it returns to the plan.
        app.WaitForScreen("== ShowMarkersPage");
        app.Steps("tap cancelButton");
        app.WaitForScreen("== MarkerFinderWebPage");
        // A single transit asks to start an inspection. Ok opens NewInspectionPage, whose second
        // step lists A1002 among its transit numbers.
        app.Steps("tap single_transit=A1002", "answer Ok");
        waitForNewInspection(app);
        app.Steps("tap nextButton");
        Assert.Contains("tap valueLabel \"A1002\"", app.WaitForScreen("Sparingnummers"));
    }

    [Fact]
    public void QueuedTransitsDownloadAndEachStaysUsable()
    {
        using var app = startInspections();
        // Kept so the second server listens where the app already points.
        var url = app.Url;
        // With the server stopped, each scan cannot fetch its location and the transit is offered
        // for the download queue instead.
        app.Server.StopAsync().GetAwaiter().GetResult();
        foreach (var code in new[] { "A1001", "A1002" })
        {
            app.Steps("tap useButton", "answer Code scannen", "scan " + code);
            app.WaitForScreen("Wil je hem in de wachtrij zetten om te downloaden?");
            app.Steps("answer Ja");
        }

        // Back online: a server with the same data and sessions.
        using var server = ApiServer.Create(new[] { "--urls", url, "--seed", Path.Combine(AppContext.BaseDirectory, "data", "seed.json") });
        // The sessions of the first Store are copied so the new server knows the app's session
        // keys.
        lock (app.Store.Sync)
            foreach (var session in app.Store.Sessions)
                server.Services.GetRequiredService<Store>().Sessions[session.Key] = session.Value;
        // Started only after the sessions are copied, so no request reaches it before they are in
        // place.
        server.StartAsync().GetAwaiter().GetResult();

        app.Steps("tap Wachtrij", "tap \"Sparingen downloaden\"");
        // Every queued transit must reach Downloaded, and then both transits and A1001's units are
        // stored.
        Assert.True(app.Host.WaitFor(() => App.Database.Connection.Table<TransitDownloadqueue>().ToList().All(q => q.QueueStatus == QueueStatus.Downloaded)));
        Assert.Equal(new[] { "A1001", "A1002" }, table<TransitDef>(app).Select(t => t.Code).Order());
        Assert.Contains(table<UnitDef>(app), u => u.Transit_Code == "A1001");

        // No plan or picture was downloaded for A1002's location, so the photo's folder is made for it.
        app.Steps("pick transitsListView 1", "answer Nieuwe inspectie toevoegen");
        // hasMarker null: this location has no plan here, so no plan step is shown.
        stepToApprove(app, hasMarker: null);
        app.Steps("tap Goedkeuren", "tap \"Foto maken\"", "photo " + Photo, "tap saveButton", "tap Inspecties");
        app.WaitForScreen("[0] A1002 | 2 | In orde");
        var line = Assert.Single(table<InspectionLine>(app), l => l.SyncStatus == SyncStatus.New);
        Assert.True(File.Exists(Path.Combine(app.DataFolder, "files", "AlbelioCache", "SL00001", line.Transit_Picture_File)));
        server.StopAsync().GetAwaiter().GetResult();
    }

    [Fact]
    public void SendingUploadsThePhotoPutsTheLineWithItsMarkerAndCleansUp()
    {
        using var app = startInspections();
        addLocationByScan(app);
        app.Steps("tap Inspecties", "tap useButton", "answer Code scannen", "scan A1002");
        // A1002 has a seeded marker, so its plan step shows that marker's plan.
        stepToApprove(app, hasMarker: true);
        app.Steps("tap Goedkeuren", "tap \"Foto maken\"", "photo " + Photo, "tap saveButton");
        app.WaitForScreen("[0] A1002 | 2 | In orde");
        var file = Assert.Single(table<InspectionLine>(app), l => l.SyncStatus == SyncStatus.New).Transit_Picture_File;

        // Versturen asks for confirmation, and Ja sends the new lines.
        app.Steps("tap Versturen", "answer Ja");
        // Sending has finished once no line is left with SyncStatus New.
        Assert.True(app.Host.WaitFor(() => !App.Database.Connection.Table<InspectionLine>().Any(l => l.SyncStatus == SyncStatus.New)));
        app.WaitForScreen("== InspectionsDashboard");

        lock (app.Store.Sync)
        {
            // The photo is uploaded once under its location. The sent line carries the inspection,
            // the picture and A1002's marker, with id 2 in state Ok.
            var upload = Assert.Single(app.Store.Uploads);
            Assert.Equal((file, "SL00001"), (upload.FileName, upload.ServiceLocation));
            var sent = Assert.Single(app.Store.InspectionLines);
            Assert.Equal(("A1002", "In orde", file), (sent.Inspection.Transit_Code, sent.Inspection.Execution_Status, sent.Picture.File));
            Assert.Equal((2, MarkerState.Ok), (sent.Marker.Id, sent.Marker.MarkerState));
        }
        // After sending, the picture's row and its file are removed from the device.
        Assert.DoesNotContain(table<TransitPicture>(app), p => p.File == file);
        Assert.False(File.Exists(Path.Combine(app.DataFolder, "files", "AlbelioCache", "SL00001", file)));
        // The marker went with the line, so it is no longer waiting to be sent.
        Assert.Equal(SyncStatus.Unchanged, Assert.Single(table<Marker>(app), m => m.TransitCode == "A1002").SyncStatus);
    }

    [Fact]
    public void AnInspectionCanBeRemovedAndSendingNoneSaysSo()
    {
        using var app = startInspections(a1003NotOnPlan);
        // With no inspections, sending only shows an alert.
        app.Steps("tap Versturen");
        Assert.Contains("\"Er zijn geen inspecties.\"", app.WaitForScreen("alert"));
        app.Steps("answer Ok");

        addLocationByScan(app);
        app.Steps("tap Inspecties", "tap useButton", "answer Code scannen", "scan A1003");
        stepToApprove(app, hasMarker: false);
        // Saving without a photo is refused with Vul alle velden in.
        app.Steps("tap Goedkeuren", "tap saveButton");
        Assert.Contains("\"Vul alle velden in\"", app.WaitForScreen("alert"));
        app.Steps("answer Ok", "tap \"Foto maken\"", "photo " + Photo, "tap saveButton");
        app.WaitForScreen("[0] A1003 | 3 | In orde");
        // Answered No to the plan question: no marker is placed.
        Assert.DoesNotContain(table<Marker>(app), m => m.TransitCode == "A1003");

        // Removing the line from the list after confirmation leaves no unsent line.
        app.Steps("pick inspectionsListView 0", "tap Verwijderen", "answer Ja");
        Assert.DoesNotContain("[0]", app.Show());
        Assert.DoesNotContain(table<InspectionLine>(app), l => l.SyncStatus == SyncStatus.New);
    }
}
