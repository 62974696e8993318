/*
 * Who may send private messages; Anyone is the zero default.
 */
namespace Dratavo.Friends.Enums
{
    public enum PrivateMessagePrivacy
    {
        Anyone = 0,
        FriendsOnly = 1,
        OnlyContactedUsers = 2
    }
}
