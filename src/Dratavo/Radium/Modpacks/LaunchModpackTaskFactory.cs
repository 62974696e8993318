/*
 * Adapts the LaunchModpackTask.Factory delegate to ILaunchModpackTaskFactory. Each call passes its
 * three arguments straight through and returns the new task as an IInstallTask.
 */
using Dratavo.Radium.InstallManagement;

namespace Dratavo.Radium.Modpacks
{
  internal class LaunchModpackTaskFactory : ILaunchModpackTaskFactory
  {
    readonly LaunchModpackTask.Factory _launchModpackTaskFactory;

    public LaunchModpackTaskFactory(LaunchModpackTask.Factory launchModpackTaskFactory)
    {
      this._launchModpackTaskFactory = launchModpackTaskFactory;
    }

    public IInstallTask LaunchModpackTask(IInstallTask parentInstallTask, string modpackId, string gameInstanceId)
    {
      return this._launchModpackTaskFactory(parentInstallTask, modpackId, gameInstanceId);
    }
  }
}
