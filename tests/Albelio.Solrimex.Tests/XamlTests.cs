/*
 * Creates an instance of every concrete Element type in the app assembly that has an
 * InitializeComponent method and a parameterless constructor, on the app's loop. It records each
 * failure as the type name and its message, and the test passes only if none fail.
 */
using System.Reflection;

namespace Albelio.Solrimex.Tests;

public class XamlTests
{
    [Fact]
    public void EveryPageAndViewLoadsItsXamlWithTheAppsResources()
    {
        // No login is needed, because the test only constructs pages and views.
        using var app = TestApp.Start(logIn: false);
        var failures = app.Host.Loop.Invoke(() =>
        {
            var failed = new List<string>();
            var xamlTypes = typeof(Albelio.Solrimex.MobileMaui.App).Assembly.GetTypes()
                .Where(t => !t.IsAbstract && typeof(Element).IsAssignableFrom(t) && t != typeof(Albelio.Solrimex.MobileMaui.App)
                    && t.GetMethod("InitializeComponent", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public) != null
                    && t.GetConstructor(Type.EmptyTypes) != null);
            foreach (var type in xamlTypes)
            {
                // Activator.CreateInstance wraps constructor errors in an outer exception, so the
                // inner message is reported when there is one.
                try { Activator.CreateInstance(type); }
                catch (Exception e) { failed.Add(type.Name + ": " + (e.InnerException ?? e).Message); }
            }
            return failed;
        });
        Assert.Empty(failures);
    }
}
