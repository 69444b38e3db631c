// Part of the host stand-in for Android: the app's main thread. One thread runs every posted action in
// order; MAUI's dispatcher, MainThread and the thread's SynchronizationContext all post to it.
using System.Collections.Concurrent;
using Microsoft.Maui.Dispatching;

namespace Albelio.Solrimex.Host;

public sealed class UiLoop : SynchronizationContext, IDispatcher, IDispatcherProvider
{
    private readonly BlockingCollection<Action> queue = new();
    private readonly Thread thread;
    private int pendingTimers;
    private int running;
    private Exception failure;

    public UiLoop()
    {
        thread = new Thread(run) { IsBackground = true, Name = "main" };
        thread.Start();
    }

    public bool IsMainThread => Thread.CurrentThread == thread;

    /// <summary>
    /// The first exception an action threw on the loop, handed on to whoever waits next.
    /// </summary>
    public Exception TakeFailure() => Interlocked.Exchange(ref failure, null);

    public bool IsIdle => queue.Count == 0 && Volatile.Read(ref running) == 0 && Volatile.Read(ref pendingTimers) == 0;

    private void run()
    {
        SetSynchronizationContext(this);
        foreach (var action in queue.GetConsumingEnumerable())
        {
            Interlocked.Increment(ref running);
            try
            {
                action();
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("main thread: " + e);
                Interlocked.CompareExchange(ref failure, e, null);
            }
            finally
            {
                Interlocked.Decrement(ref running);
            }
        }
    }

    public void Post(Action action) => queue.Add(action);

    /// <summary>
    /// Runs the function on the loop and waits for its result.
    /// </summary>
    public T Invoke<T>(Func<T> function)
    {
        if (IsMainThread)
            return function();
        var done = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
        Post(() =>
        {
            try { done.SetResult(function()); }
            catch (Exception e) { done.SetException(e); }
        });
        return done.Task.GetAwaiter().GetResult();
    }

    public void Invoke(Action action) => Invoke(() => { action(); return true; });

    public override void Post(SendOrPostCallback d, object state) => Post(() => d(state));

    public override void Send(SendOrPostCallback d, object state) => Invoke(() => d(state));

    /// <summary>
    /// Returns this same loop instead of a fresh context, as the base SynchronizationContext does,
    /// so every copy posts to the one main thread.
    /// </summary>
    public override SynchronizationContext CreateCopy() => this;

    bool IDispatcher.IsDispatchRequired => !IsMainThread;

    bool IDispatcher.Dispatch(Action action)
    {
        Post(action);
        return true;
    }

    bool IDispatcher.DispatchDelayed(TimeSpan delay, Action action)
    {
        Interlocked.Increment(ref pendingTimers);
        _ = Task.Delay(delay).ContinueWith(_ =>
        {
            Post(action);
            Interlocked.Decrement(ref pendingTimers);
        });
        return true;
    }

    IDispatcherTimer IDispatcher.CreateTimer() => new LoopTimer(this);

    IDispatcher IDispatcherProvider.GetForCurrentThread() => this;

    private sealed class LoopTimer : IDispatcherTimer
    {
        private readonly UiLoop loop;
        private Timer timer;

        public LoopTimer(UiLoop loop) => this.loop = loop;

        public TimeSpan Interval { get; set; }
        public bool IsRepeating { get; set; } = true;
        public bool IsRunning => timer != null;
        public event EventHandler Tick;

        public void Start()
        {
            Stop();
            timer = new Timer(_ => loop.Post(() =>
            {
                if (timer == null)
                    return;
                if (!IsRepeating)
                    Stop();
                Tick?.Invoke(this, EventArgs.Empty);
            }), null, Interval, IsRepeating ? Interval : Timeout.InfiniteTimeSpan);
        }

        public void Stop()
        {
            timer?.Dispose();
            timer = null;
        }
    }
}
