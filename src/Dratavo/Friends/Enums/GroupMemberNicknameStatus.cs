/*
 * Outcome of setting a member nickname; Invalid is 0, the unset default.
 */
namespace Dratavo.Friends.Enums
{
    public enum GroupMemberNicknameStatus
    {
        Invalid = 0,
        ModeratorName,
        Throttled,
        Success
    }
}
