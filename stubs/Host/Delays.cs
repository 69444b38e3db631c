// Part of the host stand-in: counts the app's timed pauses (Task.Delay) still running, so the host
// knows when the app is waiting for one of its own delays.
using System.Diagnostics;
using System.Reflection;
using HarmonyLib;

namespace Albelio.Solrimex.Host;

public static class Delays
{
    private static readonly Assembly app = typeof(Albelio.Solrimex.MobileMaui.App).Assembly;
    private static int pending;

    public static int Pending => Volatile.Read(ref pending);

    /// <summary>Every Task.Delay with a time makes one DelayPromise (with or without cancellation).</summary>
    public static void Listen()
    {
        const BindingFlags any = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance;
        new Harmony("albelio.solrimex.host.delays").Patch(typeof(Task).GetNestedType("DelayPromise", BindingFlags.NonPublic).GetConstructors(any).Single(),
            postfix: new HarmonyMethod(typeof(Delays), nameof(started)));
    }

    /// <summary>
    /// Counted when the app's code asked for it (others, such as the test runner's polling, are not)
    /// and it lasts over a second: shorter ones, such as a search page's 800 ms polling for as long
    /// as the page is open, fall within the quiet moment that `wait` waits for anyway.
    /// </summary>
    private static void started(Task __instance, uint __0)
    {
        if (__0 <= 1000 || !new StackTrace().GetFrames().Any(f => f.GetMethod()?.DeclaringType?.Assembly == app))
            return;
        Interlocked.Increment(ref pending);
        __instance.ContinueWith(_ => Interlocked.Decrement(ref pending), TaskContinuationOptions.ExecuteSynchronously);
    }
}
