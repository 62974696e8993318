/*
 * Contract with one method that runs an async update check for a game instance.
 */
using System.Threading.Tasks;
using Dratavo.Radium;

namespace Dratavo.Games.Minecraft
{
    public interface IModpackUpdateChecker
    {
        Task Check(IGameInstance gameInstance);
    }
}
