// Part of the host stand-in (stubs/Host): the phone's UI thread. One thread runs queued work in
// order; MAUI gets a dispatcher and timers on it, and awaits on it resume on it.
using System.Collections.Concurrent;
using System.Reflection;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Dispatching;

namespace fenrator.Stubs.Host;

public sealed class UiThread : IDispatcher, IDispatcherProvider, IDisposable
{
    private readonly BlockingCollection<Action> queue = new();
    private readonly List<Timer> timers = new();
    private readonly Thread thread;
    private int running;

    public UiThread()
    {
        thread = new Thread(Loop) { IsBackground = true, Name = "UI" };
        thread.Start();
        DispatcherProvider.SetCurrent(this);
        typeof(MainThread).GetMethod("SetCustomImplementation", BindingFlags.Static | BindingFlags.NonPublic)!
            .Invoke(null, new object[] { (Func<bool>)(() => !IsDispatchRequired), (Action<Action>)(action => Dispatch(action)) });
    }

    /// <summary>True while queued work is waiting or running.</summary>
    public bool IsBusy => queue.Count > 0 || running > 0;

    public bool IsDispatchRequired => Thread.CurrentThread != thread;

    public Exception LastError { get; private set; }

    public IDispatcher GetForCurrentThread() => this;

    public bool Dispatch(Action action)
    {
        try
        {
            queue.Add(action);
            return true;
        }
        catch (InvalidOperationException)
        {
            // The app has stopped; nothing runs any more.
            return false;
        }
    }

    public bool DispatchDelayed(TimeSpan delay, Action action)
    {
        Task.Delay(delay).ContinueWith(_ => Dispatch(action));
        return true;
    }

    public IDispatcherTimer CreateTimer()
    {
        var timer = new Timer(this);
        lock (timers)
        {
            timers.Add(timer);
        }

        return timer;
    }

    /// <summary>Runs the function on the UI thread and returns its result.</summary>
    public T Invoke<T>(Func<T> function)
    {
        if (!IsDispatchRequired)
        {
            return function();
        }

        var done = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
        Dispatch(() =>
        {
            try
            {
                done.SetResult(function());
            }
            catch (Exception ex)
            {
                done.SetException(ex);
            }
        });
        return done.Task.GetAwaiter().GetResult();
    }

    public void Invoke(Action action) => Invoke(() => { action(); return true; });

    public void Dispose()
    {
        lock (timers)
        {
            timers.ForEach(t => t.Stop());
        }

        queue.CompleteAdding();
    }

    private void Loop()
    {
        SynchronizationContext.SetSynchronizationContext(new Context(this));
        foreach (var action in queue.GetConsumingEnumerable())
        {
            Interlocked.Increment(ref running);
            try
            {
                action();
            }
            catch (Exception ex)
            {
                // An exception thrown on the UI thread and not handled crashes the app on a phone,
                // after Android hands it to the app's handler; here it is also kept for the host to report.
                LastError = ex;
                Console.Error.WriteLine($"E/UI: {ex}");
                Android.Runtime.AndroidEnvironment.RaiseThrowable(ex);
            }
            finally
            {
                Interlocked.Decrement(ref running);
            }
        }
    }

    private sealed class Context : SynchronizationContext
    {
        private readonly UiThread ui;

        public Context(UiThread ui) => this.ui = ui;

        public override void Post(SendOrPostCallback callback, object state) => ui.Dispatch(() => callback(state));

        public override void Send(SendOrPostCallback callback, object state) => ui.Invoke(() => callback(state));

        public override SynchronizationContext CreateCopy() => this;
    }

    private sealed class Timer : IDispatcherTimer
    {
        private readonly UiThread ui;
        private System.Threading.Timer timer;

        public Timer(UiThread ui) => this.ui = ui;

        public TimeSpan Interval { get; set; }
        public bool IsRepeating { get; set; } = true;
        public bool IsRunning => timer != null;

        public event EventHandler Tick;

        public void Start()
        {
            Stop();
            var period = IsRepeating ? Interval : Timeout.InfiniteTimeSpan;
            timer = new System.Threading.Timer(_ => ui.Dispatch(() =>
            {
                if (!IsRepeating)
                {
                    Stop();
                }

                Tick?.Invoke(this, EventArgs.Empty);
            }), null, Interval, period);
        }

        public void Stop()
        {
            timer?.Dispose();
            timer = null;
        }
    }
}
