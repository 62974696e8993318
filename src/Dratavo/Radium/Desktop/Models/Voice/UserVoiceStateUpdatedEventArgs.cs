/*
 * Event arguments for one user's voice state; with no constructor, properties stay zero or false
 * until set.
 */
namespace Dratavo.Radium.Desktop.Models.Voice
{
    public class UserVoiceStateUpdatedEventArgs : System.EventArgs, Framework.IDesktopAdapterModel
    {
        public int ClientID { get; set; }
        public int UserID { get; set; }
        public float Volume { get; set; }
        public bool IsMuted { get; set; }
    }
}
