/*
 * Drives the construction workspace through a started TestApp and checks three things: the screen
 * text, the local SQLite tables (read on the host's loop through Db) and the app's Store, which
 * the tests also change and which they read under its Sync lock. NewWorksheet, AddHours and Send
 * chain the step sequences the tests repeat, and each one waits for the screen that shows the
 * sequence has finished. Each test starts its own app with `using`, so no state carries over from
 * one test to the next.
 */
using Albelio.Solrimex.Api;
using Albelio.Solrimex.Mobile.Models;
using Albelio.Solrimex.Mobile.Views.LocationComponents;
using Albelio.Solrimex.MobileMaui;

namespace Albelio.Solrimex.Tests;

/// <summary>Jobs J7 and J10–J17: the construction workspace, from its tile.</summary>
public class ConstructionTests
{
    /// <summary>
    /// These are full picker entries, project number plus name, passed as answers to the project
    /// prompt. They are internal so other test classes can reuse them.
    /// </summary>
    internal const string So1 = "SO26001 - Brandwerend afdichten kantoor Noord";
    internal const string So3 = "SO26003 - Herstel na inspectie kantoor Noord";

    /// <summary>
    /// Runs read on the host's loop and returns its result, so database and view reads happen on
    /// that loop and not on the test thread.
    /// </summary>
    internal static T Db<T>(TestApp app, Func<T> read) => app.Host.Loop.Invoke(read);

    /// <summary>
    /// Every FSWorksheet row in the local database, read through Db.
    /// </summary>
    internal static List<FSWorksheet> Worksheets(TestApp app) => Db(app, () => App.Database.Connection.Table<FSWorksheet>().ToList());

    /// <summary>
    /// Passes a timeout of 10000 to WaitFor. On failure the message is followed by the current
    /// screen, so the assertion output shows where the app stopped.
    /// </summary>
    internal static void Eventually(TestApp app, Func<bool> condition, string what) =>
        Assert.True(app.Host.WaitFor(condition, 10000), what + "\n" + app.Show());

    /// <summary>The Active tab's Add: the project chosen, the new worksheet page opens.</summary>
    internal static void NewWorksheet(TestApp app, string project)
    {
        // The project prompt is answered with the full picker text, for example So1.
        app.Steps("tap addNewButton", "answer " + project);
        app.WaitForScreen("== WorksheetPage");
    }

    internal static void AddHours(TestApp app, string kind, string hours)
    {
        // Answers the kind prompt, then the hours prompt. The wait then matches the list row, for
        // example "Normale uren | 3".
        app.Steps("tap Uren", "tap addButton", "answer " + kind, "answer " + hours, "tap Opslaan");
        app.WaitForScreen($"{kind} | {hours}");
    }

    /// <summary>The item's Send, confirmed; the sync page runs and the dashboard comes back.</summary>
    internal static void Send(TestApp app, params string[] answers)
    {
        app.Steps("tap Versturen");
        // The given answers go first and "Ja" is always added last for the final confirmation, so
        // Send(app) answers only "Ja".
        foreach (var answer in answers.Append("Ja"))
            app.Steps("answer " + answer);
        app.WaitForScreen("== SyncConstructionPage");
        // The dashboard only returns after the sync page has finished, so this wait gets a longer
        // timeout than the default.
        app.WaitForScreen("== DashboardPage", 60000);
        app.Steps("wait");
    }

    [Fact]
    public void J7_TheConstructionTileSyncsWhatTheDashboardNeeds()
    {
        using var app = TestApp.Start();
        var dashboard = app.OpenWorkspace("Constructie", "DashboardPage");
        Assert.DoesNotContain("alert", dashboard);

        var seed = app.Store.Data;
        // Each query returns a single integer read through Db, for example a row count to compare
        // with the seed's list sizes.
        int count(string sql) => Db(app, () => App.Database.Connection.ExecuteScalar<int>(sql));
        Assert.Equal(seed.Options.Count, count("SELECT COUNT(*) FROM \"Option\""));
        Assert.Equal(seed.Products.Count, count("SELECT COUNT(*) FROM Product"));
        Assert.Equal(seed.UrenBuitendienst.Count, count("SELECT COUNT(*) FROM UrenBuitendienst"));
        Assert.Equal(seed.TextValues.Count, count("SELECT COUNT(*) FROM TextValue"));
        Assert.Equal(seed.Solutions.Count, count("SELECT COUNT(*) FROM Solution"));
        // Only checks that price book rows exist for the SOLRIMEX code, not how many there are.
        Assert.True(count("SELECT COUNT(*) FROM UnitPricebook WHERE Price_Book_Code = 'SOLRIMEX'") > 0);
        Assert.True(count("SELECT COUNT(*) FROM InternalBudgetLine WHERE Price_Book_Code = 'SOLRIMEX'") > 0);
        Assert.True(File.Exists(Path.Combine(app.DataFolder, "files", "AlbelioCache", "solrimex_20260101.sqlite")));

        // Each service order with its work order, and the location with its transits and plan.
        var orders = Db(app, () => App.Database.Connection.Table<ServiceOrder>().Select(x => x.No).OrderBy(x => x).ToList());
        // Sorted before comparing, so the order of the local table does not matter.
        Assert.Equal(new[] { "SO26001", "SO26002", "SO26003", "SO26004" }, orders);
        var workOrders = Db(app, () => App.Database.Connection.Table<Workorder>().ToList());
        // Each of the four service orders must have at least one local work order whose Source_No
        // is that order and whose resource is R0001.
        Assert.All(orders, so => Assert.Contains(workOrders, wo => wo.Source_No == so && wo.Resource_No == "R0001"));
        Assert.Equal(1, count("SELECT COUNT(*) FROM ServiceLocation WHERE No = 'SL00001'"));
        Assert.Equal(3, count("SELECT COUNT(*) FROM TransitDef WHERE Location_code = 'SL00001'"));
        Assert.True(File.Exists(Path.Combine(app.DataFolder, "files", "AlbelioCache", "SL00001", "plans", "plattegrond-bg.jpg")));
        // Errors is read under the Sync lock. An empty list means the server recorded no failure
        // during the tile's sync.
        lock (app.Store.Sync)
            Assert.Empty(app.Store.Errors);
    }

    [Fact]
    public void J10_GeneralTabEditsAreStoredAfterTheFirstSaveToo()
    {
        using var app = TestApp.Start();
        app.OpenWorkspace("Constructie", "DashboardPage");
        NewWorksheet(app, So1);
        // Worksheets on SO26001 show no Materiaal tab. J12 uses SO26003, where that tab is
        // present.
        Assert.DoesNotContain("button \"Materiaal\"", app.Show());
        app.Steps("type editor Begane grond klaar", "check Werk gereed", "tap telephoneLabel");
        // Tapping the phone label shows up in app.Printed as a tel: link with the project's
        // number.
        Assert.Contains("tel:0200000001", app.Printed);
        app.Steps("tap saveButton");
        // Werk gereed was checked, so the dashboard item reads "Ja".
        Assert.Contains("Serviceorder gereed | Ja", app.WaitForScreen("== DashboardPage"));
        var stored = Worksheets(app).Single();
        Assert.Equal(("Begane grond klaar", true), (stored.Description, stored.Work_Order_Finished));

        // Opened again: what was stored shows, and a second edit is stored as well.
        app.Steps("tap Open");
        var page = app.WaitForScreen("== WorksheetPage");
        Assert.Contains("entry editor [] = \"Begane grond klaar\"", page);
        Assert.Contains("check [x]", page);
        // "check" toggles the box, so this second check clears it. That is why the dashboard reads
        // "Nee" and the stored flag is false.
        app.Steps("type editor Ook de gang", "check Werk gereed", "tap saveButton");
        app.WaitForScreen("Serviceorder gereed | Nee");
        stored = Worksheets(app).Single();
        Assert.Equal(("Ook de gang", false), (stored.Description, stored.Work_Order_Finished));
    }

    [Fact]
    public void J11_HourLinesAreAddedEditedAndRemoved()
    {
        using var app = TestApp.Start();
        app.OpenWorkspace("Constructie", "DashboardPage");
        NewWorksheet(app, So1);
        AddHours(app, "Normale uren", "3");
        // A plain Func, so Eventually can call it directly and Db can run it on the loop.
        Func<List<FSWorksheetHourline>> lines = () => App.Database.Connection.Table<FSWorksheetHourline>().ToList();
        // The list pattern requires exactly one line, with cost object NORMAAL and quantity 3.
        Eventually(app, () => lines() is [{ Cost_Object: "NORMAAL", Quantity: 3 }], "the hour line stored");
        // The hour line points at its worksheet through GuidReference, which equals the
        // worksheet's LocalGuid.
        Assert.Equal(Worksheets(app).Single().LocalGuid, Db(app, lines).Single().GuidReference);

        app.Steps("tap Normale uren", "answer Wijzigen", "answer 5", "tap Opslaan");
        // The total label follows the edit from 3 to 5.
        Assert.Contains("label totalHoursLabel \"5\"", app.WaitForScreen("Normale uren | 5"));
        Eventually(app, () => lines() is [{ Quantity: 5 }], "the edit stored");

        app.Steps("tap Normale uren", "answer Verwijderen");
        Eventually(app, () => lines().Count == 0, "the line removed");
        Assert.DoesNotContain("Normale uren", app.Show());
        app.Steps("tap saveButton");
        Assert.Contains("0 uren", app.WaitForScreen("== DashboardPage"));
        // Removing the worksheet's last hour line leaves the worksheet itself in place.
        Assert.Single(Worksheets(app));
    }

    [Fact]
    public void J12_MaterialLinesOnAnOrderOfKindR()
    {
        using var app = TestApp.Start();
        app.OpenWorkspace("Constructie", "DashboardPage");
        NewWorksheet(app, So3);
        // Answers a category (Kit), then a product, then types the quantity 4.
        app.Steps("tap Materiaal", "tap addButton", "answer Kit", "answer Brandwerende kit 310 ml", "type decimalValueEntry 4", "tap Opslaan");
        // The quantity is shown with two decimals, a comma and the unit, so 4 prints as "4,00
        // TUBE".
        app.WaitForScreen("Brandwerende kit 310 ml | 4,00 TUBE");
        Func<List<FSWItemLine>> lines = () => App.Database.Connection.Table<FSWItemLine>().ToList();
        Eventually(app, () => lines() is [{ Item_No: "P-KIT", Quantity: 4 }], "the item line stored");

        app.Steps("tap Brandwerende kit 310 ml", "type decimalValueEntry 6", "tap Opslaan");
        app.WaitForScreen("Brandwerende kit 310 ml | 6,00 TUBE");
        Eventually(app, () => lines() is [{ Quantity: 6 }], "the edit stored");

        // Saving a quantity of 0 deletes the line instead of storing a zero.
        app.Steps("tap Brandwerende kit 310 ml", "type decimalValueEntry 0", "tap Opslaan");
        Eventually(app, () => lines().Count == 0, "the line removed");
        Assert.DoesNotContain("Brandwerende kit", app.Show());
    }

    /// <summary>The server refuses the first send; the worksheet stays for a resend, which is accepted.</summary>
    [Fact]
    public void J13_ARefusedWorksheetIsKeptAndSentAgain()
    {
        using var app = TestApp.Start();
        app.OpenWorkspace("Constructie", "DashboardPage");
        NewWorksheet(app, So1);
        app.Steps("type editor Afgedicht");
        AddHours(app, "Normale uren", "3");
        app.Steps("tap saveButton");
        app.WaitForScreen("== DashboardPage");
        var workOrder = app.Store.Data.WorkOrders.Find(x => x.No == "WO26001");
        // The work order is moved to another resource under the Sync lock before the first send.
        // It is set back before the second send.
        lock (app.Store.Sync)
            workOrder.Resource_No = "R0002";

        Send(app);
        lock (app.Store.Sync)
            Assert.Equal((1, 0), (app.Store.RefusedWorksheets.Count, app.Store.Worksheets.Count));
        var kept = Worksheets(app).Single();
        // The kept row is still New, is marked with a transmission error and has no number yet.
        Assert.Equal((SyncStatus.New, Transmission_Status.Error, null), (kept.SyncStatus, kept.Transmission_Status, kept.No));
        Assert.Contains("button syncWorksheet \"Versturen\"", app.Show());

        lock (app.Store.Sync)
            workOrder.Resource_No = "R0001";
        Send(app);
        ApiFSWorkSheetFull received;
        lock (app.Store.Sync)
            received = Assert.Single(app.Store.Worksheets);
        // The server gives the accepted worksheet its number, WS000001, and keeps the description
        // and work order.
        Assert.Equal(("WS000001", "Afgedicht", "WO26001"), (received.WorkSheet.No, received.WorkSheet.Description, received.WorkSheet.Work_Order_No));
        Assert.Equal(3, Assert.Single(received.HourLines).Quantity);
        // The local row is deleted once the send is accepted.
        Assert.Empty(Worksheets(app));
        Assert.DoesNotContain("Versturen", app.Show());
        app.Steps("tap Verzonden");
        app.WaitForScreen("SO26001 | Afdichten sparingen begane grond | 3 uren");
        // The archive folder name is today's date as yyyy-MM-dd, two underscores, then the
        // worksheet number.
        Assert.True(File.Exists(Path.Combine(app.DataFolder, "files", "AlbelioCache", "worksheets", DateTime.Now.ToString("yyyy-MM-dd") + "__WS000001", "worksheet.json")));
    }

    [Fact]
    public void J14_ASentWorksheetIsReadOnlyAndItsCopyIsSent()
    {
        using var app = TestApp.Start();
        app.OpenWorkspace("Constructie", "DashboardPage");
        NewWorksheet(app, So1);
        app.Steps("type editor Afgedicht", "tap saveButton");
        app.WaitForScreen("== DashboardPage");
        Send(app);

        app.Steps("tap Verzonden", "tap Open");
        var page = app.WaitForScreen("== WorksheetPage");
        Assert.Contains("label \"WS000001\"", page);
        // A sent worksheet opens read-only: its save button reads Sluiten, and the Uren tab has no
        // addButton.
        Assert.Contains("button saveButton \"Sluiten\"", page);
        app.Steps("tap Uren");
        Assert.DoesNotContain("addButton", app.Show());
        app.Steps("tap saveButton");
        app.WaitForScreen("== DashboardPage");

        // A double tap on the sent item resends a copy.
        app.Steps("tap SO26001", "tap SO26001", "answer Ja");
        app.WaitForScreen("== SyncConstructionPage");
        app.WaitForScreen("== DashboardPage", 60000);
        lock (app.Store.Sync)
        {
            // The server now holds both the original and the copy, and the copy has the next
            // number, WS000002.
            Assert.Equal(2, app.Store.Worksheets.Count);
            var copy = app.Store.Worksheets[1].WorkSheet;
            Assert.Equal(("WS000002", "Afgedicht", "WO26001"), (copy.No, copy.Description, copy.Work_Order_No));
        }
        Assert.Empty(Worksheets(app));
        app.Steps("wait", "tap Verzonden");
        // Splitting on the marker text gives three pieces when it occurs exactly twice, once for
        // each sent worksheet.
        Eventually(app, () => app.Show().Split("button openWorksheet").Length == 3, "both sent worksheets listed");
    }

    [Fact]
    public void J15_AProjectShowsItsInfoTransitsUnitsPhotosAndPlan()
    {
        // Only SO26001 stays active, so its item is the one on the Projects tab.
        using var app = TestApp.Start(seed: s => s.InactiveServiceOrders.UnionWith(new[] { "R0001|SO26002", "R0001|SO26003", "R0001|SO26004" }));
        app.OpenWorkspace("Constructie", "DashboardPage");
        app.Steps("tap Projecten", "tap Open");
        var info = app.WaitForScreen("== ProjectPage");
        foreach (var text in new[] { "SO26001", "Voorbeeld Vastgoed BV", "P. Jansen", "0200000001" })
            Assert.Contains($"\"{text}\"", info);
        app.Steps("tap Sparingen");
        app.WaitForScreen("A1001 | 1 | Meterkast | Begane grond");
        Assert.Contains("A1002 | 2 | Gang", app.Show());
        // Of the transits, only A1001 and A1002 are listed for this project.
        Assert.DoesNotContain("A1003", app.Show());

        app.Steps("tap A1001");
        Assert.Contains("entry questionInput [] = \"Meterkast\"", app.WaitForScreen("== TransitPage"));
        app.Steps("tap Units");
        Assert.Contains("U-BASIS | Sparing dichtzetten | 1 | N", app.Show());
        app.Steps("tap Foto's");
        Assert.Contains("SL00001/A1001-before.jpg]", app.Show());
        app.Steps("tap Tekeningen");
        var plan = Db(app, () =>
        {
            // The visual tree is searched on the loop. MarkerOnPlanView must occur exactly once.
            var view = ((IVisualTreeElement)app.Host.TopPage).GetVisualTreeDescendants().OfType<MarkerOnPlanView>().Single();
            var tree = ((IVisualTreeElement)view).GetVisualTreeDescendants();
            // The result is a tuple of the view's visibility, the first image's source text, and
            // the transit code of the single ZoomFrame marker, or null when there is no ZoomFrame.
            return (view.IsVisible, tree.OfType<Image>().First().Source?.ToString(),
                tree.OfType<Albelio.Solrimex.Mobile.Controls.ZoomFrame>().Select(x => x.Marker.TransitCode).SingleOrDefault());
        });
        Assert.True(plan.IsVisible);
        Assert.EndsWith("SL00001/plans/plattegrond-bg.jpg", plan.Item2);
        Assert.Equal("A1001", plan.Item3);

        app.Steps("tap Sluiten");
        app.WaitForScreen("== ProjectPage");
        app.Steps("tap Project sluiten");
        app.WaitForScreen("== DashboardPage");
    }

    [Fact]
    public void J16_RemovingAProjectSetsItInactiveAndSyncs()
    {
        // SO26004 starts inactive, so SO26001, SO26002 and SO26003 remain on the Projects tab.
        using var app = TestApp.Start(seed: s => s.InactiveServiceOrders.Add("R0001|SO26004"));
        app.OpenWorkspace("Constructie", "DashboardPage");
        app.Steps("tap Projecten");
        app.WaitForScreen("label \"SO26003\"");
        app.Steps("tap removeProject", "answer Ja");
        app.WaitForScreen("== SyncConstructionPage");
        app.WaitForScreen("== DashboardPage", 60000);
        lock (app.Store.Sync)
            Assert.Equal(new[] { "R0001|SO26004", "R0001|SO26003" }, app.Store.InactiveServiceOrders);
        // Four orders minus the two inactive ones leaves two local rows.
        Eventually(app, () => App.Database.Connection.Table<ServiceOrder>().Count() == 2, "SO26003 removed locally");
        app.Steps("wait", "tap Projecten");
        app.WaitForScreen("label \"SO26001\"");
        Assert.DoesNotContain("SO26003", app.Show());
    }

    [Fact]
    public void J17_MyHoursShowsTheHoursPerDay()
    {
        // Seeds a construction worksheet for R0001 with two hour lines, 6 normal hours and 1.5
        // overtime hours.
        using var app = TestApp.Start(seed: s => s.Worksheets.Add(new ApiFSWorkSheetFull
        {
            WorkSheet = new ApiFSWorksheet { worksheetType = WorksheetType.Construction, Resource_No = "R0001", Worksheet_Date = new DateTime(2026, 12, 7) },
            HourLines = new() { new() { Cost_Object = "NORMAAL", Quantity = 6 }, new() { Cost_Object = "OVERWERK", Quantity = 1.5m } }
        }));
        app.OpenWorkspace("Constructie", "DashboardPage");
        app.Steps("tap Uren");
        var hours = app.WaitForScreen("label descriptionLabel \"Overwerk\"");
        // The title is the worksheet date in "dddd, dd MMMMM yyyy" form, formatted with the
        // current culture just as the app formats it.
        Assert.Contains($"label titleLabel \"{new DateTime(2026, 12, 7):dddd, dd MMMMM yyyy}\"", hours);
        // Hours are shown with two decimals and a comma, so 6 becomes "6,00" and 1.5 becomes
        // "1,50".
        Assert.Contains("label hoursLabel \"6,00\"", hours);
        Assert.Contains("label hoursLabel \"1,50\"", hours);
    }
}
