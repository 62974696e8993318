/*
 * Per-game contract that turns one project instance on or off for a modpack.
 */
using Dratavo.Domain.Games;
using Dratavo.Domain.Projects;

namespace Dratavo.Domain.Modpacks.Projects
{
    public interface IConcreteProjectEnabler : IGameSpecific
    {
        void ChangeProjectActiveState(IProjectInstance project, bool enable, string modpackId, string modsDirectory);
    }
}
