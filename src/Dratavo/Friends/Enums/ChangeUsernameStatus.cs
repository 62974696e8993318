/*
 * Lists username change outcomes; Error is 0, so an unset result reads as failure.
 */
namespace Dratavo.Friends.Enums
{
    public enum ChangeUsernameStatus
    {
        Error = 0,
        Success,
        InvalidPassword,
        InvalidUsername,
        UsernameInUse,
        TooManyAttempts
    }
}
