/*
 * Contract for applying a property update to an instance identified by id.
 */
using FenlaLia.Contract.Modpack;

namespace Dratavo.AppService.Mods
{
	public interface ICustomProfileAppService
	{
		void Update(string guid, UpdateModpackPropertiesRequest data);
	}
}
