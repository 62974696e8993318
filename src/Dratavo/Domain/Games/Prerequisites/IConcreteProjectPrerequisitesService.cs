/*
 * Per-game installer of prerequisites for a project in the instance identified by a guid.
 */
using System.Threading.Tasks;

namespace Dratavo.Domain.Games.Prerequisites
{
    public interface IConcreteProjectPrerequisitesService
    {
        GameId GameId { get; }
        Task InstallPrerequisites(string guid, int projectId);
    }
}
