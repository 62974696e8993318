/*
 * Contract for creating an install step that enables or disables one installed project.
 */
using Dratavo.Radium.InstallManagement;

#nullable enable
namespace Dratavo.Radium.Modpacks
{
    public interface IChangeProjectActiveStateTaskFactory
    {
        IInstallTask ChangeProjectActiveStateTask(IInstallTask parentInstallTask, int gameId, string instanceId, string projectInstanceId, bool enabled);
    }
}
