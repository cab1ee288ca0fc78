/*
 * Wraps an int whose reads and writes all go through Interlocked; Increment and Decrement return
 * the updated value.
 */
namespace fenrator.Utilities
{
    public class AtomicInteger
    {
        private int integer;

        public AtomicInteger(int initialValue = 0)
        {
            integer = initialValue;
        }

        public int Decrement()
        {
            return Interlocked.Decrement(ref integer);
        }

        public int Get()
        {
            // Swapping -1 for -1 leaves the stored value unchanged whether or not it matches,
            // which makes this a fenced read.
            return Interlocked.CompareExchange(ref integer, -1, -1);
        }

        public int Increment()
        {
            return Interlocked.Increment(ref integer);
        }

        public void Set(int value)
        {
            Interlocked.Exchange(ref integer, value);
        }

        public bool TrySet(int value, int originalValue)
        {
            return Interlocked.CompareExchange(ref integer, value, originalValue) == originalValue;
        }
    }
}
