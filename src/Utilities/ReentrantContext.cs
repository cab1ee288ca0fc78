/*
 * Counts nested entries into a shared context, running onEnter when the count goes from zero to
 * one and onLeave when it drops back to zero; each entry returns a disposable built around Leave
 * that undoes it.
 */
using System;

namespace fenrator.Utilities
{
    public class ReentrantContext
    {
        private readonly Action onEnter;
        private readonly Action onLeave;
        public bool IsActive => counter.Get() > 0;

        private readonly AtomicInteger counter = new AtomicInteger(0);

        public ReentrantContext(Action onEnter = null, Action onLeave = null)
        {
            this.onEnter = onEnter;
            this.onLeave = onLeave;
        }

        public IDisposable Enter()
        {
            var newCount = counter.Increment();
            if (newCount == 1)
            {
                onEnter?.Invoke();
            }

            return new DisposeAction(Leave);
        }

        public IDisposable EnterIfFirst()
        {
            // Unlike Enter, this refuses to nest when the context is already active; a refused
            // caller gets null and must check before disposing.
            var entered = counter.TrySet(1, 0);
            if (!entered)
            {
                return null;
            }

            onEnter?.Invoke();

            return new DisposeAction(Leave);
        }

        private void Leave()
        {
            var newCount = counter.Decrement();
            if (newCount == 0)
            {
                onLeave?.Invoke();
            }
        }
    }
}
