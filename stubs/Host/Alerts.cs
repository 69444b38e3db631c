// Part of the host stand-in for Android: alerts, action sheets and prompts are shown to the user as
// text and answered with the `answer` command. The window's alert manager hands its requests to a
// proxy of MAUI's internal subscription interface.
using System.Reflection;
using Microsoft.Maui.Controls.Internals;

namespace Albelio.Solrimex.Host;

public sealed class Alerts
{
    private readonly Action<string> print;
    private readonly List<object> open = new();

    public Alerts(Action<string> print) => this.print = print;

    private static readonly System.Runtime.CompilerServices.ConditionalWeakTable<Window, Alerts> attached = new();

    public void Attach(Window window)
    {
        attached.AddOrUpdate(window, this);
        subscribe(window);
    }

    /// <summary>
    /// The window drops its alert subscription when its page changes; on a device the new page's
    /// handler subscribes again, here this patch on Window.OnPageChanged does.
    /// </summary>
    internal static void Resubscribe(Window __instance)
    {
        if (attached.TryGetValue(__instance, out var alerts))
            alerts.subscribe(__instance);
    }

    private void subscribe(Window window)
    {
        const BindingFlags any = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance;
        var manager = typeof(Window).GetProperty("AlertManager", any).GetValue(window);
        var subscriptionType = typeof(Window).Assembly.GetType("Microsoft.Maui.Controls.Platform.IAlertManagerSubscription");
        var proxy = DispatchProxy.Create(subscriptionType, typeof(AlertProxy));
        ((AlertProxy)proxy).Alerts = this;
        manager.GetType().GetField("_subscription", any).SetValue(manager, proxy);
    }

    /// <summary>The open alerts, oldest first, as the screen prints them.</summary>
    public List<string> Describe()
    {
        lock (open)
            return open.Select(describe).ToList();
    }

    public bool IsOpen
    {
        get { lock (open) return open.Count > 0; }
    }

    private static string describe(object request)
    {
        switch (request)
        {
            case AlertArguments alert:
                return $"alert \"{alert.Title}\" \"{alert.Message}\": " + string.Join(" | ", new[] { alert.Accept, alert.Cancel }.Where(x => x != null));
            case ActionSheetArguments sheet:
                var choices = (sheet.Buttons ?? Enumerable.Empty<string>()).Concat(new[] { sheet.Destruction, sheet.Cancel }).Where(x => x != null);
                return $"sheet \"{sheet.Title}\": " + string.Join(" | ", choices);
            case PromptArguments prompt:
                return $"prompt \"{prompt.Title}\" \"{prompt.Message}\" [{prompt.Placeholder}] = \"{prompt.InitialValue}\": answer with a text, or {prompt.Cancel}";
            default:
                return request.ToString();
        }
    }

    private void add(object request)
    {
        lock (open)
            open.Add(request);
        print(describe(request));
    }

    /// <summary>
    /// Answers the newest alert: an alert by one of its buttons, a sheet by one of its choices, a
    /// prompt by the text typed (its cancel button gives no text).
    /// </summary>
    public string Answer(string answer)
    {
        object request;
        lock (open)
        {
            request = open.LastOrDefault();
            if (request == null)
                return "no alert is open";
        }
        switch (request)
        {
            case AlertArguments alert:
                if (answer == alert.Accept) { remove(request); alert.SetResult(true); return ""; }
                if (answer == alert.Cancel) { remove(request); alert.SetResult(false); return ""; }
                return "choose one of: " + string.Join(" | ", new[] { alert.Accept, alert.Cancel }.Where(x => x != null));
            case ActionSheetArguments sheet:
                var choices = (sheet.Buttons ?? Enumerable.Empty<string>()).Concat(new[] { sheet.Destruction, sheet.Cancel }).Where(x => x != null).ToList();
                if (!choices.Contains(answer))
                    return "choose one of: " + string.Join(" | ", choices);
                remove(request);
                sheet.SetResult(answer);
                return "";
            case PromptArguments prompt:
                remove(request);
                prompt.SetResult(answer == prompt.Cancel ? null : answer);
                return "";
        }
        return "no alert is open";
    }

    /// <summary>
    /// The back key on an open alert: it closes as its cancel button would, but an action sheet
    /// dismissed this way gives null, as on Android.
    /// </summary>
    public bool Dismiss()
    {
        object request;
        lock (open)
            request = open.LastOrDefault();
        switch (request)
        {
            case AlertArguments alert: remove(request); alert.SetResult(false); return true;
            case ActionSheetArguments sheet: remove(request); sheet.SetResult(null); return true;
            case PromptArguments prompt: remove(request); prompt.SetResult(null); return true;
        }
        return false;
    }

    private void remove(object request)
    {
        lock (open)
            open.Remove(request);
    }

    public class AlertProxy : DispatchProxy
    {
        public Alerts Alerts;

        protected override object Invoke(MethodInfo targetMethod, object[] args)
        {
            switch (targetMethod.Name)
            {
                case "OnAlertRequested":
                case "OnActionSheetRequested":
                case "OnPromptRequested":
                    Alerts.add(args[1]);
                    break;
            }
            return null;
        }
    }
}
