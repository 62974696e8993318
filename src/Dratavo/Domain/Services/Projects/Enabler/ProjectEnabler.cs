/*
 * Dispatches an enable or disable request to the per-game enabler registered for the given game,
 * looked up in a GameId dictionary built at construction. A game with no enabler is silently
 * ignored.
 */
using System.Collections.Generic;
using System.Linq;
using Dratavo.Domain.Games;
using Dratavo.Domain.Projects;
using Dratavo.Domain.Modpacks.Projects;

namespace Dratavo.Domain.Services.Projects.Enabler
{
  public class ProjectEnabler : IProjectEnabler
  {
    private readonly Dictionary<GameId, IConcreteProjectEnabler> _concreteProjectEnablers;

    public ProjectEnabler(IEnumerable<IConcreteProjectEnabler> projectEnablers)
    {
      // ToDictionary throws ArgumentException if two enablers report the same GameId.
      _concreteProjectEnablers = projectEnablers.ToDictionary(item => item.GameId);
    }
    
    public void ChangeProjectActiveState(GameId gameId, IProjectInstance project, bool enable, string modpackId, string modsDirectory)
    {
      if (!_concreteProjectEnablers.TryGetValue(gameId, out IConcreteProjectEnabler concreteInstaller))
      {
        return;
      }

      concreteInstaller.ChangeProjectActiveState(project, enable, modpackId, modsDirectory);
    }
  }
}
