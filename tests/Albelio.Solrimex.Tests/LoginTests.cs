/*
 * Tests the login page on an app started without logging in. A successful login lists the
 * workspace tiles and writes the session token to preferences.json, so a restart opens the
 * workspace without logging in again. Empty fields and a wrong password all get the same alert and
 * create no session. Forgot password alerts according to the outcome, and the Store records each
 * user name that was actually sent.
 */
namespace Albelio.Solrimex.Tests;

public class LoginTests
{
    [Fact]
    public void LoggingInStoresTheTokenAndShowsTheWorkspaces()
    {
        using var app = TestApp.Start(logIn: false);
        var login = app.WaitForScreen("== LoginPage");
        // Nederlands is preselected in the language picker.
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

    [Fact]
    public void AnEmptyFieldOrAWrongPasswordIsRefusedWithAnAlert()
    {
        using var app = TestApp.Start(logIn: false);
        app.WaitForScreen("picker languagePicker [] = \"Nederlands\"");
        const string failed = "alert \"Inloggen\" \"Inloggen mislukt. Controleer je gebruikersnaam en wachtwoord.\": Ok";

        // Three cases: an empty user name, an empty password, and a wrong password.
        foreach (var (user, password) in new[] { ("", "welkom"), ("monteur", ""), ("monteur", "fout") })
        {
            app.Steps($"type usernameEntry {user}", $"type passwordEntry {password}", "tap Inloggen");
            Assert.Contains(failed, app.WaitForScreen("alert \""));
            app.Steps("answer Ok");
            Assert.Contains("== LoginPage", app.Show());
        }
        lock (app.Store.Sync)
            Assert.Empty(app.Store.Sessions);
        // Passes when the preferences file is absent or when it holds no AuthToken.
        Assert.False(File.Exists(Path.Combine(app.DataFolder, "preferences.json"))
            && File.ReadAllText(Path.Combine(app.DataFolder, "preferences.json")).Contains("AuthToken"));
    }

    [Fact]
    public void ForgotPasswordSaysWhetherTheNewPasswordWasSent()
    {
        using var app = TestApp.Start(logIn: false);
        app.WaitForScreen("== LoginPage");

        app.Steps("tap \"Wachtwoord vergeten\"");
        // An empty user name is checked on the page and is never sent.
        Assert.Contains("alert \"Gebruikersnaam\" \"Vul je gebruikersnaam in.\": Ok", app.WaitForScreen("alert \""));
        app.Steps("answer Ok");

        app.Steps("type usernameEntry monteur", "tap \"Wachtwoord vergeten\"");
        Assert.Contains("alert \"Wachtwoord vergeten\" \"Er is een nieuw wachtwoord naar je verstuurd.\": Ok", app.WaitForScreen("alert \""));
        app.Steps("answer Ok");

        app.Steps("type usernameEntry niemand", "tap \"Wachtwoord vergeten\"");
        Assert.Contains("alert \"Wachtwoord vergeten\" \"Het wachtwoord kon niet worden verstuurd.\": Ok", app.WaitForScreen("alert \""));
        lock (app.Store.Sync)
            Assert.Equal(new[] { "monteur", "niemand" }, app.Store.PasswordRequests);
    }
}
