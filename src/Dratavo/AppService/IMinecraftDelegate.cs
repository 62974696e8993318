/*
 * Declares the callbacks that report Minecraft work back to the caller: progress and completion of
 * a task on an instance, and progress and completion of a launcher install. The instance callbacks
 * carry the task guid and the instance model together with the step or outcome.
 */
using FenlaLia.Contract.Modpack;
using FenlaLia.Contract.Project.Operation;
using Dratavo.Domain.Projects.Operation;
using OperationCompletionReason = Dratavo.Domain.Projects.Operation.OperationCompletionReason;
using OperationErrorReason = Dratavo.Domain.Projects.Operation.OperationErrorReason;
using Dratavo.Games.Minecraft.DesktopService.Models;
using Dratavo.Radium.DesktopService.Features.Mods.Events;
using Dratavo.Radium.DesktopService.Features.Mods.Models;

namespace Dratavo.AppService
{
	public interface IMinecraftDelegate
	{
		/// <summary>
		/// The details and request arguments are nullable, so a progress report may arrive without
		/// them.
		/// </summary>
		void OnMinecraftInstanceTaskProgressChanged(
			InstallTaskProgressReason reason,
			string guid,
			MinecraftInstanceModel instance,
			InstallTokenModel? details,
			InstallProjectRequest? request);

		/// <summary>
		/// The message and name may be null, and the error reason comes alongside the completion
		/// reason.
		/// </summary>
		void OnMinecraftInstanceTaskCompleted(
			OperationCompletionReason reason,
			string? message,
			string guid,
			MinecraftInstanceModel instance,
			OperationErrorReason errorReason,
			string? name);

		void OnMinecraftLauncherInstallProgress(InstallTaskProgressReason reason);
		void OnMinecraftLauncherInstallComplete(MinecraftLauncherInstallCompletedEventArgs reason);
	}
}
