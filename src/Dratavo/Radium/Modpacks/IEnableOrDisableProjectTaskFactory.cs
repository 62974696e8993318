/*
 * Declares a factory that builds an install task enabling or disabling one modpack project.
 */
using Dratavo.Radium.InstallManagement;

namespace Dratavo.Radium.Modpacks
{
    public interface IEnableOrDisableProjectTaskFactory
    {
        IInstallTask EnableOrDisableProjectTask(IInstallTask parentInstallTask, int gameId, string modpackId, int projectId, bool enabled);
    }
}
