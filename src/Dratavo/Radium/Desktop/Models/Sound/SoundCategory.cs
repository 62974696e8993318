/*
 * Names the categories ISoundAdapter.PlaySound accepts. None is the last member at 8, while the
 * default value 0 is Notification.
 */
namespace Dratavo.Radium.Desktop.Models.Sound
{
    public enum SoundCategory
    {
        Notification,
        MessageReceived,
        OutgoingCall,
        IncomingCall,
        UserConnect,
        UserDisconnect,
        UserJoin,
        UserLeave,
        None
    }
}
