/*
 * Names conversation kinds; Friendship is 0, the value an unset field takes.
 */
namespace Dratavo.Friends.Enums
{
    public enum ConversationType
    {
        Friendship = 0,
        Group,
        AdHoc,
        GroupPrivateConversation
    }
}
