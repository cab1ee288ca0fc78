/*
 * Punch direction. None is 0, the default value of an unset PunchType.
 */
namespace fenrator.Models
{
    public enum PunchType
    {
        None,
        In,
        Out
    }
}
