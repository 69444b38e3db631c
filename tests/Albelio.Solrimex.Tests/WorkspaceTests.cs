/*
 * Drives a started test app through scripted steps and screen text to check the workspace: which
 * tiles a user's rights produce, that logout is refused while an unsent construction worksheet is
 * open, that a logout clears the token and local data for the next user, and how the dashboard
 * offers a newer app version. Each test changes the shared test store under its Sync lock, then
 * makes the app read it again through a restart, a sync or a login. The two helpers read results
 * from the screen text and from the preferences file.
 */
using Albelio.Solrimex.ApiStandIn;
using Albelio.Solrimex.Mobile.Repositories;
using Microsoft.Maui.Storage;

namespace Albelio.Solrimex.Tests;

public class WorkspaceTests
{
    /// <summary>
    /// Keeps only trimmed lines that begin with `tap "`, then cuts the five-character prefix and
    /// the closing quote. For example, `tap "Agenda"` gives Agenda. Taps on unquoted names such as
    /// menuButton are skipped, so only tiles and other quoted buttons are returned.
    /// </summary>
    private static string[] tiles(string screen) =>
        screen.Split('\n').Select(l => l.Trim()).Where(l => l.StartsWith("tap \"")).Select(l => l[5..^1]).ToArray();

    /// <summary>
    /// A stored AuthToken in preferences.json is taken as a live session; logout must remove it.
    /// </summary>
    private static bool loggedIn(TestApp app) =>
        File.ReadAllText(Path.Combine(app.DataFolder, "preferences.json")).Contains("AuthToken");

    [Fact]
    public void TheTilesFollowTheUsersRightsAndATileOpensItsEnvironment()
    {
        using var app = TestApp.Start(seed: store =>
        {
            var user = store.Data.Users[0];
            // Turning off five of the first user's rights leaves exactly the three tiles asserted
            // below.
            user.ResourceOrder = user.Survey = user.Inspection = user.Markers = user.Expenses = false;
        });
        Assert.Equal(new[] { "Constructie", "Agenda", "PoC" }, tiles(app.Show()));

        app.OpenWorkspace("Agenda", "WorkOrdersDashboardPage");

        // The tiles are read from Api/Session/My each time the workspace is built.
        lock (app.Store.Sync)
            app.Store.Data.Users[0].PoC = false;
        // The changed rights show only after a restart, when the workspace is built again.
        app.Restart();
        app.WaitForScreen("Constructie");
        Assert.Equal(new[] { "Constructie", "Agenda" }, tiles(app.Show()));
    }

    [Fact]
    public void LogoutIsRefusedWhileAConstructionWorksheetIsOpen()
    {
        using var app = TestApp.Start();
        app.OpenWorkspace("Constructie", "DashboardPage");
        // Creating a worksheet and then going back leaves it open and unsent, which is what blocks
        // the logout.
        app.Steps("tap \"Nieuwe werkstaat toevoegen\"", "answer SO26001 - Brandwerend afdichten kantoor Noord");
        app.WaitForScreen("== WorksheetPage");
        app.Steps("back");
        app.WaitForScreen("button syncWorksheet");

        app.Steps("tap menuButton", "tap Uitloggen");
        Assert.Contains("alert \"Verwijderen\" \"Er zijn nog werkstaten die niet zijn verstuurd. Verstuur deze eerst.\": Ok", app.Show());
        app.Steps("answer Ok");

        Assert.Contains("== WorkspacePage", app.Show());
        // The refused logout keeps both the open worksheet and the login.
        Assert.Single(app.Host.Loop.Invoke(() => WorksheetRepository.FindOpenConstructionWorksheets()));
        Assert.True(loggedIn(app));
    }

    [Fact]
    public void LoggingOutRebuildsTheDatabaseAndShowsTheLoginPage()
    {
        // A second user with only the construction and order rights, who logs in after the first
        // one logs out.
        using var app = TestApp.Start(seed: store => store.Data.Users.Add(new SeedUser
        {
            Username = "collega", Password = "welkom2", Name = "Piet de Vries", Phone = "0600000002", ResourceNo = "R0001", Construction = true, ResourceOrder = true
        }));
        app.OpenWorkspace("Constructie", "DashboardPage");
        Assert.NotEmpty(app.Host.Loop.Invoke(() => ServiceOrderRepository.All()));
        app.Steps("tap menuButton");

        app.Steps("tap Uitloggen");
        Assert.Contains("alert \"Verwijderen\" \"Weet je zeker dat je wilt uitloggen?\": Ja | Nee", app.Show());
        // Answering No cancels the logout and stays on the workspace.
        app.Steps("answer Nee");
        Assert.Contains("== WorkspacePage", app.Show());

        app.Steps("tap Uitloggen", "answer Ja");
        app.WaitForScreen("== LoginPage");
        Assert.False(loggedIn(app));
        // Service orders are empty after logout, which shows the local database was rebuilt.
        Assert.Empty(app.Host.Loop.Invoke(() => ServiceOrderRepository.All()));

        // The next user starts afresh, with their own tiles and under their own name.
        app.Steps("type usernameEntry collega", "type passwordEntry welkom2", "tap Inloggen");
        // The tiles now come from the second user's two rights, not from the first user's.
        Assert.Equal(new[] { "Constructie", "Bestelling" }, tiles(app.WaitForScreen("Constructie")));
        app.OpenWorkspace("Constructie", "DashboardPage");
        Assert.NotEmpty(app.Host.Loop.Invoke(() => ServiceOrderRepository.All()));
        app.Steps("tap menuButton", "tap Bestelling", "tap \"Nieuwe bestelling\"");
        // The order form is filled with the new user's name, so nothing from the previous session
        // carries over.
        Assert.Contains("entry [] = \"Piet de Vries\"", app.WaitForScreen("== NewResourceOrderPage"));
    }

    [Fact]
    public void TheHeaderBringsBackTheWorkspaceAndItsSyncButtonSyncsTheEnvironment()
    {
        using var app = TestApp.Start();
        app.OpenWorkspace("Constructie", "DashboardPage");
        // The app's subscriptions end when it goes to the background and come back with it.
        app.Steps("sleep", "resume");

        app.Steps("tap menuButton");
        app.WaitForScreen("== WorkspacePage");
        app.Steps("tap Constructie");
        app.WaitForScreen("== DashboardPage");

        // Only a new sync of the base data brings the server's newer app version to the dashboard.
        lock (app.Store.Sync)
            app.Store.Data.LastAppVersion = "2";
        app.Steps("tap syncButton");
        // A sync of the base data can take a while, so this waits up to 60 seconds for the prompt.
        var screen = app.WaitForScreen("alert \"Nieuwe versie downloaden?\"", 60000);
        Assert.Contains("== DashboardPage", screen);
    }

    [Fact]
    public void TheDashboardOffersANewerAppVersionAndOpensItsDownload()
    {
        using var app = TestApp.Start(seed: store => store.Data.LastAppVersion = "2");
        app.OpenWorkspace("Constructie", "DashboardPage");
        // The prompt appears as soon as the dashboard opens, without any tap.
        var prompt = app.WaitForScreen("alert \"");
        Assert.Contains("alert \"Nieuwe versie downloaden?\" \"Er is een nieuwe versie beschikbaar: 2. Je huidige versie is 1.\": Ja | Later", prompt);

        app.Steps("answer Ja");
        // The launcher's list of opened links is read under its own lock.
        lock (app.Host.Launcher.Opened)
            Assert.Equal(new[] { "https://app-download.example/" }, app.Host.Launcher.Opened);

        // The prompt comes back each time the dashboard shows, until the user says Later.
        app.Steps("tap menuButton", "tap Constructie");
        Assert.Contains("alert \"Nieuwe versie downloaden?\"", app.WaitForScreen("alert \""));
        app.Steps("answer Later", "tap menuButton", "tap Constructie");
        app.WaitForScreen("== DashboardPage");
        Assert.DoesNotContain("alert", app.Show());

        // A version that is not newer, written with a decimal point, offers nothing on this Dutch phone.
        lock (app.Store.Sync)
            app.Store.Data.LastAppVersion = "1.0";
        app.Steps("tap syncButton", "wait");
        app.WaitForScreen("== DashboardPage");
        // The sync still stores the server's version string; the prompt depends only on comparing
        // it with the current version.
        Assert.Equal("1.0", app.Host.Loop.Invoke(() => Preferences.Get("LastAppVersion", "")));
        Assert.DoesNotContain("alert", app.Show());
    }
}
