/*
 * Palworld's prerequisites service is the UE4SS base service given the Palworld UE4SS options,
 * with the logger, both repositories and the UE4SS management service passed straight through.
 */
using Dratavo.Domain.Projects;
using Dratavo.Games.Modloader.Ue4ss;
using Dratavo.Logging;
using Dratavo.Radium.Games.Instance;

namespace Dratavo.Games.Palworld
{
    internal sealed class ProjectPrerequisitesService : Ue4ssPrerequisitesService
    {
        public ProjectPrerequisitesService(ILogger logger, IGameInstanceRepository gameInstanceRepository, IProjectRepository projectRepository, IUE4SSManagementService uE4SSManagementService) : base(logger, gameInstanceRepository, projectRepository, uE4SSManagementService, Constants.kUe4ssOptions)
        {
        }
    }
}
