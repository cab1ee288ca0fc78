/*
 * Runs the given action on the first Dispose call only; later or concurrent calls do nothing, and
 * a null action is allowed.
 */
namespace fenrator.Utilities
{
    public class DisposeAction : IDisposable
    {
        private readonly Action action;
        private readonly AtomicBoolean isDisposed = new AtomicBoolean(false);

        public DisposeAction(Action action)
        {
            this.action = action;
        }

        public void Dispose()
        {
            if (isDisposed.TrySet())
            {
                action?.Invoke();
            }
        }
    }
}
