/*
 * Contract for asynchronously installing a given project into a game instance, implemented by
 * SmapiInstaller.
 */
using System.Threading.Tasks;
using Dratavo.Domain.Projects;
using Dratavo.Radium;

namespace Dratavo.Games.StardewValley.Prerequisites
{
    internal interface ISmapiInstaller
    {
        Task InstallAsync(IGameInstance gameInstance, Project project);
    }
}
