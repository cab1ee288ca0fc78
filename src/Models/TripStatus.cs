/*
 * Trip lifecycle statuses, numbered 0 to 10 in declaration order, with Pending as 0.
 */
namespace fenrator.Models;

public enum TripStatus
{
    Pending,
    Received,
    PickupEnroute,
    PickupArrived,
    DropoffEnroute,
    DropoffArrived,
    Completed,
    NoShow,
    WillCall,
    Error,
    GoBackToDispatched
}
