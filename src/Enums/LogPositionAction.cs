/*
 * Login is 0 and Update is 2; no member has value 1.
 */
namespace fenrator.Enums
{
    public enum LogPositionAction
    {
        Login,
        Update = 2
    }
}
