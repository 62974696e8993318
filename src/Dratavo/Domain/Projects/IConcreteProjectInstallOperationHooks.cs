using Dratavo.Domain.Games;
using System.Threading.Tasks;

namespace Dratavo.Domain.Projects
{
    /// <summary>
    /// Provides new projects the option to hook into a project's install operation.
    /// </summary>
    public interface IConcreteProjectInstallOperationHooks
    {
        /// <summary>
        /// The game whose install and uninstall events this hook handles.
        /// </summary>
        GameId GameId { get; }

        /// <summary>
        /// This event is called when the project has finished installing.
        /// </summary>
        /// <param name="installOperationContext"></param>
        /// <returns></returns>
        Task OnInstalled(InstallOperationContext installOperationContext);

        /// <summary>
        /// Called after a project is uninstalled, with the mod instance that was removed.
        /// </summary>
        Task OnUninstalled(IModInstance instance);
    }
}
