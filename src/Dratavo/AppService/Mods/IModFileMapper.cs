/*
 * Converts a project file into an AddonFileModel; the game version type id is optional.
 */
using FenlaLia.Contract.Project;
using Dratavo.Domain.Projects.Files;
using Dratavo.Domain.Projects;
using Dratavo.Radium.Addons;

namespace Dratavo.AppService.Mods
{
	internal interface IModFileMapper
	{
		AddonFileModel Map(ProjectFile modFile, int? gameVersionTypeId = null);
	}
}
