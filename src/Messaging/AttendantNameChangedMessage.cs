/*
 * Carries an attendant's new first and last name, both required at initialization.
 */
namespace fenrator.Messaging
{
  public class AttendantNameChangedMessage
  {
    public required string FirstName { get; init; }
    public required string LastName { get; init; }
  }
}
