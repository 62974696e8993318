/*
 * Callback that receives the summary when a tracked addon task finishes.
 */
using Dratavo.Radium.DesktopService.Features.Mods.Contracts;

namespace Dratavo.Radium.DesktopService.Features.Mods
{
    public interface IAddonsInstallTaskTrackerDelegate
    {
        void OnAddonTaskFinished(AddonTaskCompletionEventArgs info);
    }
}
