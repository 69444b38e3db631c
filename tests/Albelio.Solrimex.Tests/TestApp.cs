using System.Text;
using Albelio.Solrimex.ApiStandIn;
using Albelio.Solrimex.Host;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;

namespace Albelio.Solrimex.Tests;

/// <summary>
/// One run of the app: the server stand-in on a free loopback port with the test seed, and the app
/// started through the host in a fresh data folder, driven by the host's commands.
/// </summary>
public sealed class TestApp : IDisposable
{
    private readonly StringBuilder printed = new();

    public WebApplication Server { get; }
    public Store Store { get; }
    public AppHost Host { get; private set; }
    public string DataFolder { get; }

    private TestApp(Action<Store> seed)
    {
        var seedPath = Path.Combine(AppContext.BaseDirectory, "data", "seed.json");
        Server = ApiServer.Create(new[] { "--urls", "http://127.0.0.1:0", "--seed", seedPath });
        Store = Server.Services.GetRequiredService<Store>();
        seed?.Invoke(Store);
        Server.StartAsync().GetAwaiter().GetResult();
        DataFolder = Path.Combine(Path.GetTempPath(), "albelio-test-" + Guid.NewGuid().ToString("N"));
    }

    public string Url => Server.Urls.First();

    /// <summary>Starts the app; with logIn it first logs in through the login page.</summary>
    public static TestApp Start(bool logIn = true, Action<Store> seed = null)
    {
        var app = new TestApp(seed);
        app.Restart();
        if (logIn)
            app.LogIn();
        return app;
    }

    /// <summary>Starts the app again on the same data folder, as a new process would.</summary>
    public void Restart()
    {
        Host = AppHost.Start(Url, DataFolder, line => { lock (printed) printed.AppendLine(line); });
    }

    public string Printed
    {
        get { lock (printed) return printed.ToString(); }
    }

    public string Do(string command) => Host.Execute(command);

    /// <summary>Runs the commands in order; each must print nothing but what an alert prints.</summary>
    public void Steps(params string[] commands)
    {
        foreach (var command in commands)
        {
            var result = Do(command);
            Assert.False(result.StartsWith("no ") || result.StartsWith("nothing") || result.StartsWith("not ") || result.Contains("choose one of") || result.Contains("the app failed"),
                $"{command}: {result}\n{Show()}");
        }
    }

    public string Show() => Do("show");

    /// <summary>Waits until the screen shows the text.</summary>
    public string WaitForScreen(string text, int timeoutMilliseconds = 30000)
    {
        var until = DateTime.UtcNow.AddMilliseconds(timeoutMilliseconds);
        string screen;
        do
        {
            screen = Show();
            if (screen.Contains(text))
                return screen;
            Thread.Sleep(100);
        }
        while (DateTime.UtcNow < until);
        Assert.Fail($"the screen never showed \"{text}\":\n{screen}");
        return screen;
    }

    public void LogIn()
    {
        WaitForScreen("== LoginPage");
        Steps("type usernameEntry monteur", "type passwordEntry welkom", "tap Inloggen");
        WaitForScreen("Constructie");
    }

    /// <summary>Opens a workspace tile and waits for its first page.</summary>
    public string OpenWorkspace(string tile, string firstPage)
    {
        Steps("tap " + tile);
        return WaitForScreen("== " + firstPage, 60000);
    }

    public void Dispose()
    {
        try { Host?.Execute("quit"); } catch { }
        Server.StopAsync().GetAwaiter().GetResult();
        ((IDisposable)Server).Dispose();
        try { Directory.Delete(DataFolder, true); } catch { }
    }
}
