/*
 * Describes a variance alert for one client: flags for added or removed trips and for pickup, the
 * pickup time and its list of variances.
 */
namespace fenrator.Models;

using System;
using System.Collections.Generic;
using ViewModels;
using fenrator.Utilities;

public class VarianceAlert
{
    public int ID { get; set; }
    public string? ClientName { get; set; }
    public bool AddedTrip { get; set; }
    public bool RemovedTrip { get; set; }
    public bool IsPickup { get; set; }
    /// <summary>
    /// Read-only; each read formats PickupTime through AppExtensions.To12HString.
    /// </summary>
    public string? FormattedPickUpTime
    {
        get { return AppExtensions.To12HString(PickupTime); }
    }

    public TimeSpan PickupTime { get; set; }
    public List<Variance>? Variances { get; set; }
}
