/*
 * Runs a setup callback when the first caller enters a shared context and a teardown callback when
 * the last caller leaves. EnterAsync counts entries and returns an AsyncDisposeAction whose
 * disposal calls LeaveAsync. Both methods hold the same semaphore, so enter and leave callbacks
 * never overlap.
 */
namespace fenrator.Utilities
{
    public class AsyncDisposeAction : IAsyncDisposable
    {
        private readonly Func<Task> action;
        /// <summary>
        /// Flipped by the first DisposeAsync, so a repeated or concurrent dispose awaits nothing
        /// and the action runs at most once.
        /// </summary>
        private readonly AtomicBoolean isDisposed = new AtomicBoolean(false);

        public AsyncDisposeAction(Func<Task> action)
        {
            this.action = action;
        }

        public async ValueTask DisposeAsync()
        {
            if (isDisposed.TrySet())
            {
                await (action?.Invoke() ?? Task.CompletedTask);
            }
        }
    }

    public class AsyncReentrantContext
    {
        private readonly Func<Task> onEnter;
        private readonly Func<Task> onLeave;
        /// <summary>
        /// Number of open handles: two entries take it to 1 and then 2 and run onEnter once, and
        /// onLeave runs only when the second disposal brings it back to 0.
        /// </summary>
        private readonly AtomicInteger atomicInteger = new AtomicInteger(0);
        private readonly SemaphoreSlim gate = new SemaphoreSlim(1, 1);

        public AsyncReentrantContext(Func<Task> onEnter, Func<Task> onLeave)
        {
            this.onEnter = onEnter;
            this.onLeave = onLeave;
        }

        public async Task<IAsyncDisposable> EnterAsync()
        {
            // Entries and leaves take turns, so a second caller waits until onEnter has finished,
            // and an onEnter that throws leaves the count as it was.
            await gate.WaitAsync();
            try
            {
                if (atomicInteger.Increment() == 1)
                {
                    try
                    {
                        await (onEnter?.Invoke() ?? Task.CompletedTask);
                    }
                    catch
                    {
                        atomicInteger.Decrement();
                        throw;
                    }
                }
            }
            finally
            {
                gate.Release();
            }

            return new AsyncDisposeAction(LeaveAsync);
        }

        private async Task LeaveAsync()
        {
            await gate.WaitAsync();
            try
            {
                // The count is lowered before onLeave runs, so if onLeave throws, the next entry
                // starts from 0 and runs onEnter again.
                if (atomicInteger.Decrement() == 0)
                {
                    await (onLeave?.Invoke() ?? Task.CompletedTask);
                }
            }
            finally
            {
                gate.Release();
            }
        }
    }
}
