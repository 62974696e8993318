/*
 * Turns a delete request into a delete task from the task factory and queues it on the manager's
 * AddonInstallTaskManager.
 */
using System.Threading.Tasks;
using Dratavo.Radium.InstallManagement;
using Dratavo.Radium.Modpacks.InstallTasks;

namespace Dratavo.Radium.Modpacks.Delete
{
	internal class ModpacksDeletionService : IModpacksDeletionService
	{
		private readonly IModpackTaskFactory _modpackInstallTaskFactory;

		private readonly InstallTaskManager _modpackInstanceInstallTaskManager;

		public ModpacksDeletionService(IModpackTaskFactory modpackInstallTaskFactory, IInstallTaskManagerProvider installTaskManagerProvider)
		{
			_modpackInstallTaskFactory = modpackInstallTaskFactory;
			_modpackInstanceInstallTaskManager = installTaskManagerProvider.AddonInstallTaskManager;
		}

		/// <summary>
		/// The returned task is already complete, so awaiting it does not wait for the deletion,
		/// which runs when the queue picks it up. Null is passed as the root task.
		/// </summary>
		public Task DeleteModpackAsync(string modpackId, string operationId = null)
		{
			IInstallTask task = _modpackInstallTaskFactory.DeleteModpackTask(null, modpackId, operationId);
			_modpackInstanceInstallTaskManager.Enqueue(task);
			return Task.CompletedTask;
		}
	}
}
