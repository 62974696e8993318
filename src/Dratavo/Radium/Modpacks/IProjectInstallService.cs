/*
 * Starts installing one project file into a modpack and returns the resulting install task;
 * installSource defaults to InstallSource.Default.
 */
using System.Threading.Tasks;
using Dratavo.Domain.Games;
using Dratavo.Domain.Projects;
using Dratavo.Radium.InstallManagement;

namespace Dratavo.Radium.Modpacks
{
    public interface IProjectInstallService
    {
        Task<IInstallTask> InstallProjectAsync(string modpackId, int projectId, int fileId, InstallSource installSource = InstallSource.Default);
    }
}
