/*
 * Turns a project on or off in a modpack, and is also given the array of installed mods.
 */
using Dratavo.Domain.Games;
using Dratavo.Domain.Projects;

namespace Dratavo.Domain.Projects.Enabler
{
    public interface IProjectEnablerService
    {
        void ChangeProjectActiveState(GameId gameId, string modpackId, IProjectInstance projectInstance, IProjectInstance[] installMods, bool enable, string modsDirectory);
    }
}
