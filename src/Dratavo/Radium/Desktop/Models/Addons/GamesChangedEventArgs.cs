/*
 * Event data holding the reason the set of games changed, assigned once in the constructor and
 * read-only afterwards.
 */
using Dratavo.Radium.Desktop.Framework;
using System;

namespace Dratavo.Radium.Desktop.Models.Addons
{
    public class GamesChangedEventArgs : EventArgs, IDesktopAdapterModel
    {
        public GamesChangedReason Reason { get; private set; }

        public GamesChangedEventArgs(GamesChangedReason reason)
        {
            this.Reason = reason;
        }
    }
}
