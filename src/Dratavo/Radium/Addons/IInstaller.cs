/*
 * Installs an addon file from a source, reporting completion or cancellation through events rather
 * than return values.
 */
using System;

namespace Dratavo.Radium.Addons {
    public interface IInstaller {
        event Action<bool, string> InstallCompleted;
        event Action InstallCancelled;
        void Install(string source, AddonInstance addOn, Dratavo.AddOns.AddOnFile file);
        void Cancel();
    }
}
