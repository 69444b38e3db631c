/*
 * Drives the app's PoC workspace through TestApp's text commands and checks both the screen text
 * and what the server's Store received. OpenPoc starts a logged-in app, opens the PoC tile and
 * waits for the second listed order, so each test begins on a loaded list. Tests then step the UI
 * with Steps, poll the screen with WaitForScreen, and read Store only under its Sync lock.
 */
namespace Albelio.Solrimex.Tests;

public class PocTests
{
    private static TestApp OpenPoc()
    {
        var app = TestApp.Start();
        app.OpenWorkspace("PoC", "PoCDashboardPage");
        // Waiting for row [1] rather than only the page name means at least two rows are on
        // screen, which the index-based selects below rely on.
        app.WaitForScreen("[1] SO26002");
        return app;
    }

    [Fact]
    public void J42_OnlyMovedPercentagesAreSentAndTheListIsReloaded()
    {
        using var app = OpenPoc();
        // Orders of kind R are not listed.
        Assert.DoesNotContain("SO26003", app.Show());
        // A percentage moved and put back is not sent.
        app.Steps("select [0] 80", "select [0] 40", "select [1] 33", "tap Versturen", "answer Ja");
        // The reload is recognised by today's date, formatted dd-MM-yyyy, appearing as the last
        // entry of the order that was sent.
        var reloaded = app.WaitForScreen("Huidige PoC | 35% | Laatste invoer | " + DateTime.Today.ToString("dd-MM-yyyy"));
        Assert.Contains("[0] SO26001 | Brandwerend afdichten kantoor Noord | Huidige PoC | 40%", reloaded);
        lock (app.Store.Sync)
        {
            // Single fails if row [0], moved to 80 and back to 40, had also been sent, so this
            // proves only the moved percentage goes out.
            var sent = app.Store.PocUpdates.Single();
            Assert.Equal(("SO26002", 35), (sent.No, sent.Percentage_of_completion));
        }
    }

    [Fact]
    public void CancelPutsThePercentagesBackAndSendsNothing()
    {
        using var app = OpenPoc();
        app.Steps("select [0] 80");
        // Selecting changes only the picker column to 80%, while the stored current PoC stays 40%.
        Assert.Contains("| 40% | Laatste invoer | 01-12-2026 | 80%", app.Show());
        app.Steps("tap Annuleren", "answer Ja");
        app.WaitForScreen("| 40% | Laatste invoer | 01-12-2026 | 40%");
        // Sending after the cancel must reach the server with no update, which the empty
        // PocUpdates below confirms.
        app.Steps("tap Versturen", "answer Ja");
        app.WaitForScreen("[1] SO26002");
        lock (app.Store.Sync)
            Assert.Empty(app.Store.PocUpdates);
    }

    [Fact]
    public void J43_AServiceOrderOpensWithItsDocumentsAndPhone()
    {
        using var app = OpenPoc();
        app.Steps("tap [0] Opdracht");
        var detail = app.WaitForScreen("== PocDetailPage");
        Assert.Contains("label workOrderSpecLines \"Sleutel ophalen bij de receptie.\"", detail);
        app.Steps("tap 0200000001", "tap werkinstructie.pdf");
        // Two launches are expected: the phone number as a tel: URI, then the PDF as a local file
        // whose bytes match the test data's copy.
        Assert.True(app.Host.WaitFor(() => app.Host.Launcher.Opened.Count == 2));
        Assert.Equal("tel:0200000001", app.Host.Launcher.Opened[0]);
        Assert.Equal(File.ReadAllBytes(Path.Combine(AppContext.BaseDirectory, "data", "files", "Documenten", "SO26001", "werkinstructie.pdf")),
            File.ReadAllBytes(app.Host.Launcher.Opened[1]));

        // Search finds an unlisted order of the user's, and says so when nothing matches.
        app.Steps("tap Sluiten", "tap Zoeken", "answer 26003");
        // The search needs no SO prefix: typing 26003 finds SO26003.
        app.WaitForScreen("tap valueLabel \"SO26003\"");
        app.Steps("tap Sluiten", "tap Zoeken", "answer XYZ");
        app.WaitForScreen("alert \"Niet gevonden\" \"De SO XYZ is niet gevonden\"");
    }
}
