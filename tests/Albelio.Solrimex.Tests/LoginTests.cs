namespace Albelio.Solrimex.Tests;

public class LoginTests
{
    [Fact]
    public void LoggingInStoresTheTokenAndShowsTheWorkspaces()
    {
        using var app = TestApp.Start(logIn: false);
        var login = app.WaitForScreen("== LoginPage");
        Assert.Contains("picker languagePicker [] = \"Nederlands\"", login);

        app.LogIn();

        var workspace = app.Show();
        Assert.Contains("== WorkspacePage", workspace);
        foreach (var tile in new[] { "Constructie", "Bestelling", "Agenda", "Declaraties", "PoC", "Inspectie", "Opname", "Markers" })
            Assert.Contains($"tap \"{tile}\"", workspace);
        lock (app.Store.Sync)
            Assert.Contains(app.Store.Sessions.Keys, token => File.ReadAllText(Path.Combine(app.DataFolder, "preferences.json")).Contains(token));

        // The stored token opens the workspace straight away on the next start.
        app.Restart();
        app.WaitForScreen("== WorkspacePage");
    }
}
