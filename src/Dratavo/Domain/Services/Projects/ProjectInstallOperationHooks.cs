/*
 * Routes install and uninstall notifications to a game-specific hooks object. A hooks object
 * supplied in the constructor's collection for that GameId takes precedence; otherwise the
 * optional IConfiguredGames is asked. When neither yields one, the call completes at once with
 * Task.CompletedTask.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Dratavo.Domain.Games;
using Dratavo.Domain.Projects;

namespace Dratavo.Domain.Services.Projects
{
  public class ProjectInstallOperationHooks : IProjectInstallOperationHooks
  {
    private readonly Dictionary<GameId, IConcreteProjectInstallOperationHooks> _concreteProjectInstallOperationHooks;
    private readonly IConfiguredGames _configuredGames;

    public ProjectInstallOperationHooks(IEnumerable<IConcreteProjectInstallOperationHooks> concreteProjectInstallOperationHooks,
                                        IConfiguredGames configuredGames = null)
    {
      // ToDictionary throws ArgumentException when two hooks share a GameId.
      _concreteProjectInstallOperationHooks = concreteProjectInstallOperationHooks.ToDictionary(item => item.GameId);
      _configuredGames = configuredGames;
    }

    /// <summary>
    /// Returns null when no hooks are registered for the game and configuredGames is null or has
    /// none to return.
    /// </summary>
    private IConcreteProjectInstallOperationHooks For(GameId gameId)
    {
      return _concreteProjectInstallOperationHooks.TryGetValue(gameId, out IConcreteProjectInstallOperationHooks item)
        ? item
        : _configuredGames?.GetInstallOperationHooks(gameId);
    }

    public Task OnInstalled(InstallOperationContext installOperationContext)
    {
      var concreteProjectInstallOperationHooks = For(installOperationContext.GameId);

      return concreteProjectInstallOperationHooks == null
        ? Task.CompletedTask
        : concreteProjectInstallOperationHooks.OnInstalled(installOperationContext);
    }

    public Task OnUninstalled(IModInstance instance, GameId gameId)
    {
      var concreteProjectInstallOperationHooks = For(gameId);

      return concreteProjectInstallOperationHooks == null
        ? Task.CompletedTask
        : concreteProjectInstallOperationHooks.OnUninstalled(instance);
    }
  }
}
