/*
 * Marks a user block as active, the zero default, or inactive.
 */
namespace Dratavo.Friends.Enums
{
    public enum UserBlockStatus
    {
        Active = 0,
        Inactive
    }
}
