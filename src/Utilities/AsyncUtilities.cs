namespace fenrator.Utilities
{
    /// <summary>
    /// Runs the async action at most once, even when DisposeAsync is called repeatedly or
    /// concurrently.
    /// </summary>
    public class AsyncDisposeAction : IAsyncDisposable
    {
        private readonly Func<Task> action;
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

    /// <summary>
    /// Reference-counts nested entries: onEnter runs only on the 0 to 1 transition, and onLeave
    /// only when the count returns to 0.
    /// </summary>
    public class AsyncReentrantContext
    {
        private readonly Func<Task> onEnter;
        private readonly Func<Task> onLeave;
        private readonly AtomicInteger atomicInteger = new AtomicInteger(0);

        public AsyncReentrantContext(Func<Task> onEnter, Func<Task> onLeave)
        {
            this.onEnter = onEnter;
            this.onLeave = onLeave;
        }

        public async Task<IAsyncDisposable> EnterAsync()
        {
            if (atomicInteger.Increment() == 1)
            {
                await (onEnter?.Invoke() ?? Task.CompletedTask);
            }

            // Each handle must be disposed exactly once to balance its increment;
            // AsyncDisposeAction ignores repeat disposal.
            return new AsyncDisposeAction(LeaveAsync);
        }

        private async Task LeaveAsync()
        {
            if (atomicInteger.Decrement() == 0)
            {
                await (onLeave?.Invoke() ?? Task.CompletedTask);
            }
        }
    }
}
