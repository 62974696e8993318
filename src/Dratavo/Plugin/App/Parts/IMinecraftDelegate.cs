/*
 * Lists the callbacks for Minecraft events: instance changes with a reason, install task progress
 * and completion for an instance identified by GUID, and the progress and completion of the
 * launcher install.
 */
using Dratavo.Radium.DesktopService.Features.Mods.Events;
using Dratavo.Radium.DesktopService.Features.Mods.Models;
using Dratavo.Radium.InstallManagement;
using Dratavo.Radium.Minecraft.DesktopService.Models;

namespace Dratavo.Plugin.App.Parts
{
    public interface IMinecraftDelegate
    {
        void OnMinecraftInstanceChanged(MinecraftInstanceModel instance, MinecraftInstancesChangedReason reason);

        void OnMinecraftInstanceTaskProgressChanged(InstallTaskProgressReason reason, string guid, MinecraftInstanceModel instance, InstallTokenModel details);

        void OnMinecraftInstanceTaskCompleted(InstallTaskCompletionReason reason, string message, string guid, MinecraftInstanceModel instance, InstallTaskErrorReason errorReason, string name, bool isVanilla);

        void OnMinecraftLauncherInstallProgress(InstallTaskProgressReason reason);

        void OnMinecraftLauncherInstallComplete(MinecraftLauncherInstallCompletedEventArgs reason);
    }
}
