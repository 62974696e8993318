/*
 * Declares the update desktop adapter. It raises an event when an update is available and takes
 * calls to check for or apply updates. It switches or updates to a branch given as an int, and
 * reports the current release type as an int and the version as a string.
 */
using Dratavo.Radium.Desktop.Framework;
using Dratavo.Radium.Desktop.Models.Update;
using System;

namespace Dratavo.Radium.Desktop.Adapters
{
    public interface IUpdateAdapter : IDesktopAdapter
    {
        event EventHandler<UpdateAvailableEventArgs> UpdateAvailable;

        void CheckForUpdates();
        void UpdateNow();
        void SwitchBranch(int branch);
        int GetCurrentReleaseType();      
        string GetCurrentVersion();
        void UpdateToBranch(int branch);
    }
}
