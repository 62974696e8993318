/*
 * Forwards a request to change a project's active state to the IProjectEnabler obtained from
 * Resolver at call time, passing every argument through unchanged.
 */
using Dratavo.Domain.Games;
using Dratavo.Domain.Projects;
using Dratavo.Domain.Projects.Enabler;

namespace Dratavo.Domain.Services.Projects.Enabler
{
  public class ProjectEnableService : IProjectEnablerService
  {
    public void ChangeProjectActiveState(GameId gameId, IProjectInstance project, bool enable, string modpackId, string modsDirectory)
    {
      var projectEnabler = Resolver.Get<IProjectEnabler>();
      projectEnabler.ChangeProjectActiveState(gameId, project, enable, modpackId, modsDirectory);
    }
  }
}
