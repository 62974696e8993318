namespace Dratavo.Radium.Desktop.Models.Voice
{
    using System;
    using Dratavo.Radium.Desktop.Framework;

    /// <summary>
    /// Event data naming, by username, the user a friend call should be started with; the name
    /// stays settable.
    /// </summary>
    public class StartFriendCallEventArgs : EventArgs, IDesktopAdapterModel
    {
        public string Username { get; set; }

        public StartFriendCallEventArgs(string username)
        {
            this.Username = username;
        }
    }
}
