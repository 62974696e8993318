using Dratavo.Domain.Games;
using System.Threading.Tasks;

namespace Dratavo.Domain.Projects
{
    /// <summary>
    /// Provides new projects the option to hook into a project's install operation.
    /// </summary>
    public interface IProjectInstallOperationHooks
    {
        /// <summary>
        /// This event is called when the project has finished installing.
        /// </summary>
        /// <param name="installOperationContext"></param>
        /// <returns></returns>
        Task OnInstalled(InstallOperationContext installOperationContext);

        /// <summary>
        /// Unlike the game-specific hook, this one takes the game id as an argument.
        /// </summary>
        Task OnUninstalled(IModInstance instance, GameId gameId);
    }
}
