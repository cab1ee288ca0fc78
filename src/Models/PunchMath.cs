/*
 * Computes worked and break hours from a sequence of punches. Split(2) cuts the punches into
 * groups, and each group becomes a PunchPair whose first punch is the in time and whose second, if
 * present, is the out time. WorkingHours sums the span of each pair. BreakHours sums the gaps
 * between neighbouring pairs as supplied by Pairwise. Both return hours as a double, or null when
 * there are too few pairs.
 */
namespace fenrator.Models
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    public static class PunchMath
    {
        public static double? WorkingHours(IEnumerable<Punch> punches)
        {
            // ToList materializes the pairs, so the emptiness check and the sum do not run the
            // split again. Aggregate without a seed needs at least one element, which is why an
            // empty list returns null first.
            var punchTimePairs = GetPunchTimePairs(punches).ToList();
            if (!punchTimePairs.Any())
            {
                return null;
            }

            // Example: pairs 08:00–12:00 and 12:30–17:00 give 4 h + 4.5 h = 8.5 hours.
            var totalWorkingTime = punchTimePairs
                .Select(p => p.GetWorkingTime())
                .Aggregate(Add);

            return totalWorkingTime.TotalHours;
        }

        public static double? BreakHours(IEnumerable<Punch> punches)
        {
            var punchTimePairs = GetPunchTimePairs(punches).ToList();
            // Fewer than two pairs leave no gap to measure. With the pairs above, the gap from
            // 12:00 to 12:30 gives 0.5 hours.
            if (punchTimePairs.Count < 2)
            {
                return null;
            }

            var totalBreakTime = punchTimePairs
                .Pairwise(GetTimeBetweenPairs)
                .Aggregate(Add);

            return totalBreakTime.TotalHours;
        }

        private static TimeSpan Add(TimeSpan timeSpan1, TimeSpan timeSpan2)
        {
            return timeSpan1.Add(timeSpan2);
        }

        private static IEnumerable<PunchPair> GetPunchTimePairs(IEnumerable<Punch> punches)
        {
            if (!punches.Any())
            {
                return new List<PunchPair>();
            }

            return punches.Split(2).Select(CreatePunchPair);
        }

        private static TimeSpan GetTimeBetweenPairs(PunchPair first, PunchPair second)
        {
            // Duration keeps the gap positive even if the times are out of order. A missing out or
            // in time counts as zero.
            if (first.PunchOut.HasValue && second.PunchIn.HasValue)
            {
                return second.PunchIn.Value.Subtract(first.PunchOut.Value).Duration();
            }

            return TimeSpan.Zero;
        }

        private static PunchPair CreatePunchPair(IEnumerable<Punch> punches)
        {
            var @in = punches.First();
            // A group with a single punch gets a null PunchOut, so GetWorkingTime counts it as
            // zero.
            var @out = punches.Skip(1).FirstOrDefault();
            return new PunchPair
            {
                PunchIn = @in.TimeUtc,
                PunchOut = @out?.TimeUtc,
            };
        }

        private class PunchPair
        {
            public DateTime? PunchIn { get; set; }

            public DateTime? PunchOut { get; set; }

            public TimeSpan GetWorkingTime()
            {
                if (this.PunchIn.HasValue && this.PunchOut.HasValue)
                {
                    return this.PunchOut.Value.Subtract(this.PunchIn.Value).Duration();
                }

                return TimeSpan.Zero;
            }
        }
    }
}
