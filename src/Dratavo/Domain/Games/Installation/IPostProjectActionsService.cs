/*
 * Contracts for steps run after a mod instance is installed or uninstalled. Per-game
 * implementations expose their GameId, and the general service takes the game as an argument.
 */
using System.Threading.Tasks;
using Dratavo.Domain.Mods;

namespace Dratavo.Domain.Games.Installation
{
    public interface IConcretePostProjectActionsService
    {
        GameId GameId { get; }
        Task PreformPostInstallation(IModInstance instance);
        Task PreformPostUninstallation(IModInstance instance);
    }

    public interface IPostProjectActionsService
    {
        Task PreformPostInstallation(IModInstance instance, GameId gameId);
        Task PreformPostUninstallation(IModInstance instance, GameId gameId);
    }
}
