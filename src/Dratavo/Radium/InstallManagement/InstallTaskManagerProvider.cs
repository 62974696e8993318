/*
 * Builds two separate install task managers, each with a queue limit of 2 and a thread limit of 1.
 * It starts both in the constructor, so they are running as soon as the provider exists.
 */
using Dratavo.Domain.Operation;

namespace Dratavo.Radium.InstallManagement
{
	public class InstallTaskManagerProvider : IInstallTaskManagerProvider
	{
		public InstallTaskManager AddonInstallTaskManager { get; }

		public InstallTaskManager MinecraftInstallTaskManager { get; }

		public InstallTaskManagerProvider(IOperationRepository operationRepository)
		{
			AddonInstallTaskManager = new InstallTaskManager(new InstallTaskManagerConfig(queueLimit: 2, threadLimit: 1), operationRepository);
			MinecraftInstallTaskManager = new InstallTaskManager(new InstallTaskManagerConfig(queueLimit: 2, threadLimit: 1), operationRepository);

			AddonInstallTaskManager.Start();
			MinecraftInstallTaskManager.Start();
		}
	}
}
