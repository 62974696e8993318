/*
 * Creates, under a root task, the install task that launches a modpack in a given game instance.
 */
using Dratavo.Radium.InstallManagement;

namespace Dratavo.Radium.Modpacks
{
    public interface ILaunchModpackTaskFactory
    {
        IInstallTask LaunchModpackTask(IInstallTask rootInstallTask, string modpackId, string gameInstanceId);
    }
}
