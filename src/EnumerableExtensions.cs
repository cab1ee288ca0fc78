/*
 * Extension methods over sequences: one feeds each adjacent pair of elements to a selector, the
 * other cuts a sequence into consecutive fixed-size chunks.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace fenrator;

public static class EnumerableExtensions
{
    public static IEnumerable<TResult> Pairwise<TSource, TResult>(this IEnumerable<TSource> source, Func<TSource, TSource, TResult> resultSelector)
    {
        using (IEnumerator<TSource> it = source.GetEnumerator())
        {
            if (it.MoveNext())
            {
                TSource previous = it.Current;
                while (it.MoveNext())
                {
                    // The old value of previous is passed as the first argument, and only then is
                    // it overwritten. For a, b, c this yields f(a,b) and then f(b,c); fewer than
                    // two elements yield nothing.
                    yield return resultSelector(previous, previous = it.Current);
                }
            }
        }
    }

    /// <summary>
    /// Split the array into multiple arrays of the given size
    /// </summary>
    public static IEnumerable<IEnumerable<T>> Split<T>(this IEnumerable<T> array, int size)
    {
        if (size <= 0)
        {
            throw new ArgumentOutOfRangeException(nameof(size), "size cannot be less than 1");
        }

        var count = array.Count();
        if (count < size)
        {
            // A sequence shorter than size, including an empty one, comes back whole as a single
            // chunk.
            yield return array;
            yield break;
        }

        // The float division rounds the chunk count up. With 10 items and size 3 the bound is
        // 3.33, so i runs from 0 to 3 and the last chunk holds one item.
        for (int i = 0; i < (float)count / size; i++)
        {
            yield return array.Skip(i * size).Take(size);
        }
    }
}
