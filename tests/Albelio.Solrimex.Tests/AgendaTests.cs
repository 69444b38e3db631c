using Albelio.Solrimex.Api;
using Albelio.Solrimex.ApiStandIn;

namespace Albelio.Solrimex.Tests;

public class AgendaTests
{
    /// <summary>Monday of this week, where the agenda's two weeks start.</summary>
    private static readonly DateTime Monday = DateTime.Today.AddDays(-(((int)DateTime.Today.DayOfWeek + 6) % 7));

    /// <summary>The seed's work orders fall in the second week of the agenda opened on 13 Dec 2026; on another day
    /// they are moved by whole weeks to fall there again.</summary>
    private static void Seed(Store store, Action<Func<string, ApiWorkOrder>> change = null)
    {
        var weeks = (Monday - new DateTime(2026, 12, 7)).Days;
        foreach (var wo in store.Data.WorkOrders)
            wo.Starting_Date_Time = wo.Starting_Date_Time.AddDays(weeks);
        change?.Invoke(no => store.Data.WorkOrders.Single(x => x.No == no));
    }

    /// <summary>The agenda list as the screen prints it: each weekday of the two weeks with its work orders.</summary>
    private static string Agenda(params (int day, string order)[] rows)
    {
        var text = "list agendaItemsListView:";
        int i = 0;
        for (int day = 0; day < 14; day++)
        {
            if (day % 7 >= 5)
                continue;
            text += $"\n    -- {Monday.AddDays(day):dddd dd-MM-yyyy}";
            foreach (var row in rows.Where(r => r.day == day))
                text += $"\n    [{i++}] {row.order}";
        }
        return text;
    }

    [Fact]
    public void J44_TheAgendaShowsTwoWeeksOfWorkOrdersAndSyncsAgain()
    {
        using var app = TestApp.Start(seed: store => Seed(store));
        app.OpenWorkspace("Agenda", "WorkOrdersDashboardPage");
        var screen = app.WaitForScreen("[3] SO26003");
        Assert.Contains(Agenda((7, "SO26001 | Afdichten sparingen begane grond"), (8, "SO26001 | Afdichten sparingen begane grond"),
            (9, "SO26002 | Inspectie sparingen"), (10, "SO26003 | Herstel sparing A1003")) + "\n  button openButton", screen);

        app.Steps("tap Synchroniseren");
        Assert.True(app.Host.WaitFor(() => !app.Show().Contains("[disabled]")), app.Show());
        app.WaitForScreen("[3] SO26003");
    }

    [Fact]
    public void NonWorkingDaysWeekendsAndTheReferencePointPlaceTheWorkOrders()
    {
        using var app = TestApp.Start(seed: store => Seed(store, wo =>
        {
            // Twenty hours from this Friday: Friday, then (past the weekend) Monday and Tuesday.
            wo("WO26001").Starting_Date_Time = Monday.AddDays(4).AddHours(8);
            wo("WO26001").Duration_Time = 20;
            // On a non-working day the order moves to the next.
            store.Data.NonWorking.Add(new ApiNonWorking { Date = wo("WO26002").Starting_Date_Time.Date, Description = "Vrij" });
            // Not yet planned: left out.
            wo("WO26003").Actual_Reference_Point = 20;
        }));
        app.OpenWorkspace("Agenda", "WorkOrdersDashboardPage");
        var screen = app.WaitForScreen("[3] SO26002");
        Assert.Contains(Agenda((4, "SO26001 | Afdichten sparingen begane grond"), (7, "SO26001 | Afdichten sparingen begane grond"),
            (8, "SO26001 | Afdichten sparingen begane grond"), (10, "SO26002 | Inspectie sparingen")) + "\n  button openButton", screen);
    }

    [Fact]
    public void J45_AWorkOrderOpensWithItsAsbestosWarningDocumentsAndPhone()
    {
        static List<ApiSLSpecLine> asbestos(string line, string value) => new()
        {
            new ApiSLSpecLine { Type = "Group", Description = "Asbest" },
            new ApiSLSpecLine { Type = "Line", Description = line, Value = value }
        };
        using var app = TestApp.Start(seed: store => Seed(store, wo =>
        {
            wo("WO26001").SLSpecLines = asbestos("Asbest aanwezig", "Ja");
            wo("WO26002").SLSpecLines = asbestos("Bouwjaar", "1980");
        }));
        app.OpenWorkspace("Agenda", "WorkOrdersDashboardPage");
        app.WaitForScreen("[3] SO26003");
        app.Steps("pick 0", "tap Open");
        var detail = app.WaitForScreen("alert \"ASBEST AANWEZIG!\" \"Let op! In dit gebouw is asbest aangetroffen\": Ok");
        Assert.Contains("== WorkOrderDetailPage", detail);
        Assert.Contains("label \"Asbest aanwezig Ja\"", detail);
        app.Steps("answer Ok", "tap 0200000001", "tap werkinstructie.pdf");
        Assert.True(app.Host.WaitFor(() => app.Host.Launcher.Opened.Count == 2));
        Assert.Equal("tel:0200000001", app.Host.Launcher.Opened[0]);
        Assert.EndsWith(Path.Combine("Workorders", "WO26001", "werkinstructie.pdf"), app.Host.Launcher.Opened[1]);
        Assert.True(File.Exists(app.Host.Launcher.Opened[1]));

        // A building from before 1995 may hold asbestos.
        app.Steps("tap Sluiten", "pick 2", "tap Open");
        app.WaitForScreen("alert \"MOGELIJK ASBEST!\" \"Let op! In dit gebouw is er een asbest risico\": Ok");
    }
}
