/*
 * Platform status-bar height, plus posting a trip-update notification built from a VarianceAlert.
 */
using fenrator.Models;

namespace fenrator.PlatformSpecificInterfaces
{
    public interface IStatusBar
    {
        int GetHeight();

        void AddTripUpdateNotification(VarianceAlert variance);
    }
}
