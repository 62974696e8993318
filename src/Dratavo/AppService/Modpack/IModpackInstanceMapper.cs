/*
 * Converts domain modpack instances into ModpackInstanceModel contract objects, singly or in
 * sequence.
 */
using System.Collections.Generic;
using FenlaLia.Contract.Modpack;
using Dratavo.Domain.Modpacks;

namespace Dratavo.AppService.Modpack
{
	public interface IModpackInstanceMapper
	{
		IEnumerable<ModpackInstanceModel> Map(IEnumerable<ModpackInstance> modpackInstances);

		ModpackInstanceModel Map(ModpackInstance modpackInstance);
	}
}
