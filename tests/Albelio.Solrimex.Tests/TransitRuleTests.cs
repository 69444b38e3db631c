using Albelio.Solrimex.Api;
using Albelio.Solrimex.Mobile.Models;
using Albelio.Solrimex.MobileMaui;
using static Albelio.Solrimex.Tests.TransitWizardTests;

namespace Albelio.Solrimex.Tests;

/// <summary>
/// The rules the transit jobs rest on: an AFTER photo before a transit is finished, the materials
/// booked from the units' internal budget lines (once), and what a wizard stores or refuses.
/// </summary>
public class TransitRuleTests
{
    private static List<FSWItemLine> items(TestApp app) =>
        app.Host.Loop.Invoke(() => App.Database.Connection.Query<FSWItemLine>("SELECT * FROM FSWItemLine ORDER BY Item_No"));

    private static void reopen(TestApp app, string code)
    {
        app.Steps("tap " + code, "answer Open");
        app.WaitForScreen("Is de sparing gereed?");
    }

    [Fact]
    public void FinishingNeedsAnAfterPhotoAndBooksTheUnitsBudgetLinesOnce()
    {
        using var app = OpenTransitTab();
        EditToSurcharges(app, "A1001", "Opmerking", "Foto na maken", "Is de sparing gereed?");

        // No AFTER photo: "ready" is refused and nothing is booked; "not ready" stores the transit open.
        app.Steps("tap Ja");
        app.WaitForScreen("alert \"Geen foto's\"");
        app.Steps("answer Ok", "tap Nee");
        app.WaitForScreen("\"A1001 | 1 | Meterkast | Begane grond\"");
        var (transit, units, _) = StoredTransit(app, "A1001");
        Assert.Equal(TransitStatus.InProgress, transit.Status);
        Assert.False(Assert.Single(units).Finished);
        Assert.Empty(items(app));

        // With an AFTER photo it is finished: its unit too, and U-BASIS's budget lines are booked.
        reopen(app, "A1001");
        app.Steps("tap Vorige", "tap \"Foto na maken\"", "photo " + Photo);
        app.WaitForScreen("transitImageView");
        Next(app, "Is de sparing gereed?");
        app.Steps("tap Ja");
        app.WaitForScreen("\"A1001 | 1 | Meterkast | Begane grond\"");
        Assert.True(app.Host.WaitFor(() => items(app).Count == 2, 10000));
        (transit, units, _) = StoredTransit(app, "A1001");
        Assert.Equal(TransitStatus.Finished, transit.Status);
        Assert.True(Assert.Single(units).Finished);
        Assert.Equal(new[] { ("P-KIT", 0.5m), ("P-WOL", 0.1m) }, items(app).Select(i => (i.Item_No, i.Quantity)));

        // Finishing it again books nothing more.
        reopen(app, "A1001");
        app.Steps("tap Ja");
        app.WaitForScreen("\"A1001 | 1 | Meterkast | Begane grond\"");
        Assert.False(app.Host.WaitFor(() => items(app).Sum(i => i.Quantity) != 0.6m, 3000));
    }

    [Fact]
    public void NewTransitWithoutAUsableCodeIsNeitherSavedNorStored()
    {
        using var app = OpenTransitTab(Maintenance);
        app.Steps("tap newButton", "answer Nieuwe sparing");
        app.WaitForScreen("Code scannen");

        app.Steps("tap \"Terug naar sparing\"");
        app.WaitForScreen("alert \"QR-code\" \"Er is geen code ingevuld.\"");
        app.Steps("answer Ok");

        // A code already in use, and a code over 20 characters, are not taken.
        foreach (var (code, alert) in new[] { ("B2001", "Deze code is al in gebruik."), ("Q-1234567890-1234567890", "De QR-code is te lang.") })
        {
            app.Steps("tap \"Code scannen\"");
            app.WaitForScreen("scanner");
            app.Steps("scan " + code);
            app.WaitForScreen(alert);
            app.Steps("answer Ok", "tap Volgende");
            Assert.Contains("button \"Code scannen\"", app.Show());
            Assert.DoesNotContain("codeTextLabel \"" + code, app.Show());
        }

        app.Steps("tap Vorige", "answer Ja");
        app.WaitForScreen("== WorksheetPage");
        Assert.Equal(0, app.Host.Loop.Invoke(() => App.Database.Connection.ExecuteScalar<int>("SELECT count(*) FROM TransitInput")));
    }
}
