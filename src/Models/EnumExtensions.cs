/*
 * Adds helpers on the trip status, stop type and trip category enums: a completeness test, short
 * stop codes and a dispatch-category test.
 */
using fenrator.Constants;

namespace fenrator.Models;

public static class EnumExtensions
{
    public static bool IsComplete(this TripStatus status)
    {
        // Exactly these four statuses return true; every other status returns false.
        return status == TripStatus.Completed ||
               status == TripStatus.NoShow ||
               status == TripStatus.WillCall ||
               status == TripStatus.Error;
    }
    
    public static char ToStopTypeChar(this StopType stopType)
    {
        switch (stopType)
        {
            case StopType.Pickup:
                return 'P';

            case StopType.Dropoff:
                return 'D';

            default:
                // Any stop type other than Pickup or Dropoff yields the digit zero, not a letter.
                return '0';
        }
    }

    public static string ToStopTypeString(this StopType stopType)
    {
        switch (stopType)
        {
            case StopType.Pickup:
                return "PU";

            case StopType.Dropoff:
                return "DO";

            default:
                // Other stop types give an empty string rather than null.
                return string.Empty;
        }
    }

    public static bool IsDispatchCategory(this TripCategory category)
    {
        return category == TripCategory.DispatchToday ||
               category == TripCategory.DispatchTomorrow;
    }
}
