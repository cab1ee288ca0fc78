/*
 * Login outcomes; Unknown is zero, so it is the default value.
 */
namespace fenrator;

public enum LoginStatus
{
    Unknown = 0,
    LocationRequired = 1,
    AuthenticationFailure = 2,
    Success = 3,
}
