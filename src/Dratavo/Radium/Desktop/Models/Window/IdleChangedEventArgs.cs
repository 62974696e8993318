namespace Dratavo.Radium.Desktop.Models.Window
{
    using System;
    using Dratavo.Radium.Desktop.Framework;

    /// <summary>
    /// Event data reporting idle time as a whole number of seconds, fixed at construction because
    /// the setter is private.
    /// </summary>
    public class IdleChangedEventArgs : EventArgs, IDesktopAdapterModel
    {
        public int IdleSeconds { get; private set; }

        public IdleChangedEventArgs(int idleSeconds)
        {
            this.IdleSeconds = idleSeconds;
        }
    }
}
