/*
 * User connection states; Offline is 0, so an unset value reads offline.
 */
namespace Dratavo.Friends.Enums
{
    public enum UserConnectionStatus
    {
        Offline = 0,
        Online,
        Away,
        Invisible,
        Idle,
        DoNotDisturb
    }
}
