/*
 * Base for modpack install tasks: one log category shared by all subclasses, with
 * ProgressReportType.None passed to BaseInstallTask.
 */
using Dratavo.Domain.Events;
using Dratavo.Domain.Operation;
using Dratavo.Logging;
using Dratavo.Radium.InstallManagement;

namespace Dratavo.Radium.Modpacks.InstallTasks
{
	public abstract class BaseModpackInstallTask : BaseInstallTask
	{
		protected static readonly LogCategory Logger = new LogCategory("Modpack Install Flow");

		protected string _profileNameOverride;

		protected BaseModpackInstallTask(IInstallTask installTask, string operationId = null)
			: base(installTask, operationId, ProgressReportType.None)
		{
		}
	}
}
