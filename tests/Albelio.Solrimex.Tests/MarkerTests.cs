using Albelio.Solrimex.Api;
using Albelio.Solrimex.Mobile.Models;
using Albelio.Solrimex.MobileMaui;

namespace Albelio.Solrimex.Tests;

/// <summary>J26: transits placed on a plan from the Markers tile and sent with the worksheet.</summary>
public class MarkerTests
{
    /// <summary>Opens the Markers tile, starts a worksheet on SO26001 and shows its transit tab.</summary>
    private static void openMarkerWorksheet(TestApp app)
    {
        app.OpenWorkspace("Markers", "MarkersDashboardPage");
        app.Steps("tap addNewButton", "answer SO26001 - Brandwerend afdichten kantoor Noord");
        app.WaitForScreen("== WorksheetPage");
        app.Steps("tap Sparing");
    }

    /// <summary>In the open TransitToPlanWizardPage: the plan of SL00001, the crosshair dragged onto
    /// the plan's middle (the 800 x 600 plan lies at 100,177 scaled by 411/800 until moved), next.</summary>
    private static void placeOnPlan(TestApp app)
    {
        app.WaitForScreen("== TransitToPlanWizardPage");
        app.Steps("tap nextButton", "tap \"Begane grond\"", "tap nextButton");
        app.WaitForScreen("label pageTitleLabel \"Begane grond\"");
        app.Steps("tap crosshairZoomContainer at 305,331", "tap nextButton");
    }

    private static List<Marker> markers(TestApp app, string transit) =>
        app.Host.Loop.Invoke(() => App.Database.Connection.Table<Marker>().Where(m => m.TransitCode == transit).ToList());

    [Fact]
    public void APlacedTransitsMarkerIsStoredAndSentWithTheWorksheet()
    {
        using var app = TestApp.Start();
        openMarkerWorksheet(app);
        app.Steps("tap searchButton", "answer Code scannen", "scan A1002");
        placeOnPlan(app);
        app.Steps("tap saveButton");
        app.WaitForScreen("tap \"A1002 | 2 | Gang | Begane grond\"");

        var placed = Assert.Single(markers(app, "A1002"), m => m.Id == 0);
        Assert.Equal(1, placed.Plan_Id);
        Assert.InRange(placed.XPosition, 395, 401);
        Assert.InRange(placed.YPosition, 296, 302);

        app.Steps("tap saveButton");
        app.WaitForScreen("== MarkersDashboardPage");
        app.Steps("tap syncWorksheet", "answer Ja");
        app.WaitForScreen("== MarkersDashboardPage");
        app.Host.WaitFor(() => !App.Database.Connection.Table<FSWorksheet>().Any());

        ApiMarker sent;
        lock (app.Store.Sync)
            sent = Assert.Single(app.Store.Worksheets).TransitInputs.Single(t => t.Transit.Code == "A1002").Marker;
        Assert.Equal((1, placed.XPosition, placed.YPosition), (sent.Plan_Id, sent.XPosition, sent.YPosition));
        lock (app.Store.Sync)
            Assert.Contains(app.Store.FindLocation("SL00001").LocationComponents[0].Plans[0].Markers, m => m.Id == sent.Id && m.TransitCode == "A1002");
        // The server's id is kept, so the marker is not sent as new again.
        Assert.Contains(markers(app, "A1002"), m => m.Id == sent.Id && m.XPosition == placed.XPosition && m.SyncStatus == SyncStatus.Unchanged);
    }

    [Fact]
    public void OutstandingListsTransitsNotOnAPlanUntilOneIsPlaced()
    {
        using var app = TestApp.Start(seed: store =>
        {
            foreach (var code in new[] { "A1004", "A1005" })
                store.Data.ServiceLocations[0].Transits.Add(new ApiTransitDefFull
                {
                    Transit = new ApiTransitDef { Code = code, Key = "TransitDef;SL00001-" + code, Location_code = "SL00001", Reference = code[4..], Floor_plan = "" },
                    UnitsDefs = new(),
                    Pictures = new()
                });
        });
        openMarkerWorksheet(app);
        app.Steps("tap openButton");
        var outstanding = app.WaitForScreen("[1] A1005");
        Assert.Contains("[0] A1004", outstanding);
        Assert.DoesNotContain("[2]", outstanding);
        app.Steps("pick facilitiesListView 0");

        // Without a position on the plan the wizard asks for a marker first.
        app.WaitForScreen("== TransitToPlanWizardPage");
        app.Steps("tap saveButton");
        Assert.Contains("Plaats eerst een marker op de tekening.", app.Show());
        app.Steps("answer Ok");

        placeOnPlan(app);
        app.Steps("tap saveButton");
        // Taken off the worksheet again, the placed transit is no longer outstanding.
        app.Steps("tap A1004", "answer Verwijderen", "answer Ja", "answer Ja");
        app.WaitForScreen("button openButton");
        app.Steps("tap openButton");
        Assert.DoesNotContain("A1004", app.WaitForScreen("[0] A1005"));
    }
}
