/*
 * Puts the container-built EnableOrDisableProjectTask.Factory delegate behind the
 * IEnableOrDisableProjectTaskFactory interface, so callers get an IInstallTask without naming the
 * concrete task.
 */
using Dratavo.Radium.Modpacks.Projects;
using Dratavo.Radium.InstallManagement;

namespace Dratavo.Radium.Modpacks
{
    internal class EnableOrDisableProjectTaskFactory : IEnableOrDisableProjectTaskFactory
    {
        private readonly EnableOrDisableProjectTask.Factory _enableOrDisableProjectTaskFactory;

        public EnableOrDisableProjectTaskFactory(EnableOrDisableProjectTask.Factory enableOrDisableProjectTaskFactory)
        {
            _enableOrDisableProjectTaskFactory = enableOrDisableProjectTaskFactory;
        }
        public IInstallTask EnableOrDisableProjectTask(IInstallTask parentInstallTask, int gameId, string modpackId, int projectId, bool enabled)
        {
            // The arguments are passed through unchanged and in the same order.
            return _enableOrDisableProjectTaskFactory(parentInstallTask, gameId, modpackId, projectId, enabled);
        }
    }
}
