/*
 * Entry point that starts watching an install task and reporting its progress events.
 */
using Dratavo.Domain.Projects.Operation;
using Dratavo.Radium.InstallManagement;

namespace Dratavo.Radium
{
    public interface IAddonsInstallTaskTracker
    {
        void InstallAddonTask(ProjectOperationContext operationContext, IInstallTask task, bool update = false);
    }
}
