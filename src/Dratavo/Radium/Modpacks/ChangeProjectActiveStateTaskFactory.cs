/*
 * Builds change-project-active-state steps by forwarding each call to the container-supplied
 * delegate. That delegate creates the concrete task, so callers depend only on the interface and
 * IInstallTask, not on the task's service dependencies.
 */
using Dratavo.Radium.InstallManagement;

#nullable enable
namespace Dratavo.Radium.Modpacks
{
    internal class ChangeProjectActiveStateTaskFactory : IChangeProjectActiveStateTaskFactory
    {
        private readonly ChangeProjectActiveStateTask.Factory _changeProjectActiveStateTaskFactory;

        public ChangeProjectActiveStateTaskFactory(ChangeProjectActiveStateTask.Factory changeProjectActiveStateTaskFactory)
        {
            _changeProjectActiveStateTaskFactory = changeProjectActiveStateTaskFactory;
        }

        public IInstallTask ChangeProjectActiveStateTask(IInstallTask parentInstallTask, int gameId, string instanceId, string ProjectInstanceId, bool enabled)
        {
            // Arguments are passed through unchanged and in the same order as the delegate's
            // parameters.
            return _changeProjectActiveStateTaskFactory(parentInstallTask, gameId, instanceId, ProjectInstanceId, enabled);
        }
    }
}
