/*
 * Contract for applying an InstancePropertiesChange to the game instance tied to a project
 * collection.
 */
using Dratavo.Domain.Collection;
using FenlaLia.Contract.Games.Instance;

namespace Dratavo.AppService.Instance
{
	public interface IInstanceAppService
	{
		void ChangeInstanceProperties(IProjectCollection projectCollection, InstancePropertiesChange props);
	}
}
