/*
 * Holds one punch-in and punch-out pair for display, turning each time into text and computing the
 * hours between them. The constructor sets the times and the missing flags through private
 * setters. Each setter raises a change for the matching text property, so bound text refreshes
 * whenever a time or flag changes.
 */
using System;
using fenrator.Utilities;

namespace fenrator.ViewModels
{
    public class PunchItemViewModel : ViewModelBase
    {
        private TimeSpan? punchIn;
        private bool punchInMissing;
        private TimeSpan? punchOut;
        private bool punchOutMissing;

        public PunchItemViewModel(TimeSpan? punchIn, TimeSpan? punchOut, bool isLastItem)
        {
            PunchIn = punchIn;
            PunchOut = punchOut;
            // A null punch-in is always flagged missing, whatever the item's position.
            PunchInMissing = !PunchIn.HasValue;
            // On the last item a null punch-out is not flagged, so it shows "--:--" instead of
            // MISSING.
            if (!isLastItem)
            {
                PunchOutMissing = !PunchOut.HasValue;
            }
        }

        public TimeSpan? PunchIn
        {
            get
            {
                return this.punchIn;
            }

            private set
            {
                if (SetProperty(ref this.punchIn, value))
                {
                    // PunchInTimeText is computed and has no setter, so it must be announced here
                    // when its input changes.
                    OnPropertyChanged("PunchInTimeText");
                }
            }
        }

        public bool PunchInMissing
        {
            get
            {
                return this.punchInMissing;
            }

            private set
            {
                if (SetProperty(ref this.punchInMissing, value))
                {
                    OnPropertyChanged("PunchInTimeText");
                }
            }
        }

        public string PunchInTimeText
        {
            get
            {
                return GetDisplayTime(PunchIn, PunchInMissing);
            }
        }

        public TimeSpan? PunchOut
        {
            private set
            {
                if (SetProperty(ref this.punchOut, value))
                {
                    OnPropertyChanged("PunchOutTimeText");
                }
            }

            get
            {
                return this.punchOut;
            }
        }

        public bool PunchOutMissing
        {
            private set
            {
                if (SetProperty(ref this.punchOutMissing, value))
                {
                    OnPropertyChanged("PunchOutTimeText");
                }
            }

            get
            {
                return this.punchOutMissing;
            }
        }

        public string PunchOutTimeText
        {
            get
            {
                return GetDisplayTime(PunchOut, PunchOutMissing);
            }
        }

        public double? TotalHours
        {
            get
            {
                // Null unless both times are set.
                if (!PunchIn.HasValue || !PunchOut.HasValue)
                {
                    return null;
                }
                // For example, in 08:30 and out 17:00 give 8.5; an out earlier than in gives a
                // negative number.
                return (PunchOut.Value - PunchIn.Value).TotalHours;
            }
        }

        /// <summary>
        /// The missing flag wins over a present time; a time with no flag is shown as 12-hour text
        /// by To12HString.
        /// </summary>
        string GetDisplayTime(TimeSpan? time, bool missing)
        {
            if (missing)
            {
                return ("Missing").ToUpper();
            }
            if (!time.HasValue)
            {
                return "--:--";
            }
            return time.Value.To12HString();
        }
    }
}
