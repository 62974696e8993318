/*
 * Declares the modpack-level operations as a contract without implementation: export tree lookup,
 * launch, property and profile edits, project toggling, install and task cancellation.
 */
using FenlaLia.Contract.Modpack;

namespace Dratavo.AppService.Modpacks
{
	/// <summary>
	/// Modpack launch, property edits and task cancellation, addressed by string ids.
	/// </summary>
	public interface IModpacksAppService
	{
		System.Threading.Tasks.Task<Dratavo.Radium.Modpacks.Models.ExportModpackItemModel> GetExportTreeAsync(string modpackId);

		void LaunchModpack(string modpackId, string gameInstanceId);

		void ChangeModpackProperties(string modpackId, UpdateModpackPropertiesRequest request);

		void CancelModpackTask(string instanceId);

		void InstallModpack(int projectId, int fileId, string operationId);

		/// <summary>
		/// Unlike EnableOrDisableProject, this names the project by its project instance id within
		/// a game instance rather than by project id within a modpack.
		/// </summary>
		void ChangeProjectActiveState(int gameId, string instanceId, string projectInstanceId, bool enabled);

		void EnableOrDisableProject(int gameId, string modpackId, int projectId, bool enabled);

		void ChangeProfileOptions(string modpackId, string imagePath, string modpackName, bool? allowContentManagement);
	}
}
