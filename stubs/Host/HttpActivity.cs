// Part of the host stand-in: counts the app's HTTP requests on their way, so the host knows when the
// app is waiting for the server.
using System.Diagnostics;

namespace Albelio.Solrimex.Host;

public static class HttpActivity
{
    private static int inFlight;

    public static int InFlight => Volatile.Read(ref inFlight);

    public static void Listen() => DiagnosticListener.AllListeners.Subscribe(new Listeners());

    private sealed class Listeners : IObserver<DiagnosticListener>
    {
        public void OnNext(DiagnosticListener listener)
        {
            if (listener.Name == "HttpHandlerDiagnosticListener")
                listener.Subscribe(new Requests());
        }

        public void OnCompleted() { }
        public void OnError(Exception error) { }
    }

    private sealed class Requests : IObserver<KeyValuePair<string, object>>
    {
        public void OnNext(KeyValuePair<string, object> value)
        {
            if (value.Key == "System.Net.Http.HttpRequestOut.Start")
                Interlocked.Increment(ref inFlight);
            else if (value.Key == "System.Net.Http.HttpRequestOut.Stop")
                Interlocked.Decrement(ref inFlight);
        }

        public void OnCompleted() { }
        public void OnError(Exception error) { }
    }
}
