/*
 * Declares the operations on mods installed in a game instance. They cover lookup by instance,
 * installed id, project id or group, and installing, updating, removing and uninstalling projects.
 * They also cover changing installed properties and lock state, and checking game prerequisites.
 * Most calls name the target instance or modpack by a string id, and the asynchronous ones return
 * tasks of response models.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using FenlaLia.Contract.Minecraft;
using FenlaLia.Contract.Project;
using FenlaLia.Contract.Project.Operation;
using Dratavo.Domain;
using Dratavo.Domain.Games;
using InstallSource = Dratavo.Domain.Games.InstallSource;
using UpdateInstalledAddonPropertiesChange = FenlaLia.Contract.Project.UpdateInstalledAddonPropertiesChange;
using Dratavo.Games.Minecraft;
using Dratavo.Radium.Addons;
using Dratavo.Radium.DesktopService.Features.Mods.Contracts;
using Dratavo.Radium.DesktopService.Features.Mods.Models;
using Dratavo.Domain.Projects;

namespace Dratavo.AppService.Mods
{
	public interface IInstalledModsAppService
	{
		void Initialize();

		Task<InstalledModModel[]> GetAll(string instanceId);

		Task<InstalledModModel> GetById(string instanceId, string installedProjectId);

		Task<InstalledModModel> GetByProjectId(string instanceId, int projectId);

		Task<InstalledModModel[]> GetByGroupId(string instanceId, string groupId);

		/// <summary>
		/// Installs one file of one addon into a game instance, where InstallProjectToModpackAsync
		/// targets a modpack id instead.
		/// </summary>
		Task<CommonAddonResponse> InstallModAsync(string gameInstanceGuid, int addonId, int fileId, InstallSource installSource);

		Task<CommonAddonResponse> InstallProjectToModpackAsync(string modpackId, int projectId, int fileId, InstallSource InstallSource);

		Task<CommonAddonResponse> UpdateProjectInModpackAsync(string modpackId, int addonId, int fileId);

		/// <summary>
		/// Takes several project ids in one call and returns a sequence of responses rather than
		/// one.
		/// </summary>
		IEnumerable<RemoveProjectsFromModpackResponse> RemoveProjectsFromModpack(string modpackId, int[] projectIds);

		Task<int[]> InstallProjectsAsync(string gameInstanceGuid, IReadOnlyList<ModFilePair> files, InstallSource installSource);

		/// <summary>
		/// Takes installed-project ids, not project ids, within the given collection.
		/// </summary>
		Task<UninstallAddonResponse[]> UninstallAsync(string collectionId, string[] installedProjectIds);

		CommonAddonResponse CheckGamePrerequisites(string gameInstanceGuid);

		CommonAddonResponse DeleteSavedVariables(string gameInstanceGuid, int addonId);

		Task<CommonAddonResponse> UpdateAllModsAsync(string gameInstanceGuid);

		Task<CommonAddonResponse> UpdateModAsync(string gameInstanceGuid, int addonId, int fileId);

		/// <summary>
		/// This overload takes the contract change type chosen by the alias above.
		/// </summary>
		CommonAddonResponse UpdateInstalledModProperties(UpdateInstalledAddonPropertiesChange request);

		/// <summary>
		/// Same-named change type from the desktop service namespace, so this overload is kept
		/// apart by its full name.
		/// </summary>
		CommonAddonResponse UpdateInstalledModProperties(Dratavo.Radium.DesktopService.Features.Mods.Contracts.UpdateInstalledAddonPropertiesChange request);

		InstalledModModel ToInstalledModModel(AddonInstance addonInstance);

		InstalledModModel ToInstalledModModel(ProjectInstance addonInstance);

		/// <summary>
		/// Locks or unlocks one installed project, chosen by its installed-project id within the
		/// instance.
		/// </summary>
		void ChangeProjectLockedState(string instanceId, string projectInstanceId, bool locked);

		void UpdateInstalledProjectProperties(string instanceId,
			UpdateInstalledProjectPropertiesChange change);
	}
}
