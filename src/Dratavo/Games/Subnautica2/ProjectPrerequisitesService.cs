/*
 * Subnautica 2 prerequisites check that adds no logic of its own. It hands the generic UE4SS
 * prerequisites service its repositories and management service, together with the game's shared
 * UE4SS options.
 */
#pragma warning disable CA1062 // Validate arguments of public methods

namespace Dratavo.Games.Subnautica2;

using Dratavo.Domain.Projects;
using Dratavo.Games.Modloader.Ue4ss;
using Dratavo.Logging;
using Radium.Games.Instance;

internal sealed class ProjectPrerequisitesService : Ue4ssPrerequisitesService
{
    public ProjectPrerequisitesService(
        ILogger logger,
        IGameInstanceRepository gameInstanceRepository,
        IProjectRepository projectRepository,
        IUE4SSManagementService uE4SSManagementService)
        : base(logger, gameInstanceRepository, projectRepository, uE4SSManagementService, Constants.kUe4ssOptions)
    {
    }
}
