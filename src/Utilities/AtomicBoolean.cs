/*
 * Stores a boolean as an int of 0 or 1 so Interlocked can read it and flip it atomically across
 * threads.
 */
namespace fenrator.Utilities
{
    public class AtomicBoolean
    {
        private int boolAsInt;

        public AtomicBoolean(bool initialValue = false)
        {
            boolAsInt = initialValue ? 1 : 0;
        }

        public bool Get()
        {
            return Interlocked.CompareExchange(ref boolAsInt, -1, -1) != 0;
        }

        public bool TryReset()
        {
            return TrySet(false);
        }

        public bool TrySet()
        {
            return TrySet(true);
        }

        public bool TrySet(bool value)
        {
            var newValue = value ? 1 : 0;
            var originalValue = !value ? 1 : 0;
            // TrySet(true) swaps 0 for 1 and returns true; if the value is already 1, nothing
            // changes and it returns false.
            var result = Interlocked.CompareExchange(ref boolAsInt, newValue, originalValue);
            return originalValue == result;
        }
    }
}
