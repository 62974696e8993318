/*
 * Converts installed addons or project instances into InstalledModModel contract objects, singly
 * or as sequences.
 */
using System.Collections.Generic;
using FenlaLia.Contract.Project;
using Dratavo.Domain.Projects.Files;
using Dratavo.Games.Minecraft;
using Dratavo.Radium.Addons;
using Dratavo.Domain.Projects;

namespace Dratavo.AppService.Mods
{
	public interface IInstalledModMapper
	{
		IEnumerable<InstalledModModel> Map(IEnumerable<AddonInstance> installedMods);

		IEnumerable<InstalledModModel> Map(IEnumerable<ProjectInstance> installedMods);

		/// <summary>
		/// includeFileList defaults to true; pass false to leave the file list out of the model.
		/// </summary>
		InstalledModModel Map(AddonInstance installedMod, bool includeFileList = true);

		InstalledModModel Map(ProjectInstance projectInstance);
	}
}
