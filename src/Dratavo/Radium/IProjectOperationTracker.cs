/*
 * Records a project install under an operation context and install task; passing update as true
 * records an update instead.
 */
using System.Threading.Tasks;
using Dratavo.Radium.InstallManagement;
using Dratavo.Domain.Projects.Operation;

namespace Dratavo.Radium
{
    public interface IProjectOperationTracker
    {
        Task TrackProjectInstallAsync(ProjectOperationContext operationContext, IInstallTask task, bool update = false);
    }
}
