/*
 * Installs a project's prerequisites for a given game and instance.
 */
using System.Threading.Tasks;

namespace Dratavo.Domain.Games.Prerequisites
{
    public interface IProjectPrerequisitesService
    {
        Task InstallPrerequisites(string guid, GameId gameId, int projectId);
    }
}
