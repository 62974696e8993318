/*
 * Gives access to two separate install task managers, one for addons and one for Minecraft.
 */
namespace Dratavo.Radium.InstallManagement
{
    public interface IInstallTaskManagerProvider
    {
        InstallTaskManager AddonInstallTaskManager { get; }
        InstallTaskManager MinecraftInstallTaskManager { get; }
    }
}
