/*
 * Runs a callback repeatedly on the application dispatcher at a fixed interval until stopped, and
 * can be started again afterwards. Start gives the dispatcher a tick that checks the cancellation
 * source current at that moment. Stop swaps in a new source and cancels the old one, so the
 * running timer ends on its next tick without calling back, and a later Start gets an uncancelled
 * token.
 */
namespace fenrator.Services.Device
{
    public class StoppableTimer
    {
        public bool IsStarted { get; private set; }

        private readonly TimeSpan timespan;
        private readonly Action callback;
        private CancellationTokenSource cancellation;

        public StoppableTimer(TimeSpan timespan, Action callback)
        {
            try
            {
                this.timespan = timespan;
                this.callback = callback;
                this.cancellation = new CancellationTokenSource();
            }
            catch (Exception ex) when (ExceptionFilterUtility.LogAndCatch(ex))
            {
            }
        }

        public void Start()
        {
            try
            {
                // Captured locally so that a Stop replacing the field cancels this timer without
                // affecting one started later.
                var cts = cancellation;
                Microsoft.Maui.Controls.Application.Current?.Dispatcher.StartTimer(timespan, () =>
                {
                    if (cts.IsCancellationRequested)
                        return false;

                    this.callback.Invoke();
                    return true;
                });
                // Set even when there is no current Application and no timer was scheduled.
                IsStarted = true;
            }
            catch (Exception ex) when (ExceptionFilterUtility.LogAndCatch(ex))
            {
            }
        }

        public void Stop()
        {
            try
            {
                Interlocked.Exchange(ref cancellation, new CancellationTokenSource()).Cancel();
                IsStarted = false;
            }
            catch (Exception ex) when (ExceptionFilterUtility.LogAndCatch(ex))
            {
            }
        }
    }
}
