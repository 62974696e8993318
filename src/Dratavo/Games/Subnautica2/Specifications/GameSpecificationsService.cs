/*
 * Builds a project's specifications from its category. Mods, BlueprintMods and UE4SSMods projects
 * are unzipped and copied without first deleting the target path. Any other category, or a project
 * with no section, is not unzipped and has its target deleted before the copy.
 */
#pragma warning disable CA1062 // Validate arguments of public methods

namespace Dratavo.Games.Subnautica2.Specifications;

using Dratavo.Domain.Games;
using Dratavo.Domain.Games.Specifications;
using Dratavo.Domain.Projects;
using System;

internal partial class GameSpecificationsService : IConcreteGameSpecificationsService
{
    public GameId GameId => GameId.Subnautica2;

    IGameSpecifications IConcreteGameSpecificationsService.GameSpecifications { get; } = new GameSpecifications();

    public ProjectSpecifications GetProjectSpecifications(Project project)
    {
        if (project == null)
        {
            throw new ArgumentNullException(nameof(project));
        }

        return new ProjectSpecifications(ShouldUnzip(project), ShouldDeleteTargetPathBeforeCopy(project));
    }

    private bool ShouldUnzip(Project project)
    {
        // A null CategorySection makes the switched value null, which falls to the default arm, so
        // the project is not unzipped.
        return project.CategorySection?.GameCategoryId switch
        {
            (int)CategoryClasses.Mods or (int)CategoryClasses.BlueprintMods or (int)CategoryClasses.UE4SSMods
            => true,
            _ => false,
        };
    }

    private bool ShouldDeleteTargetPathBeforeCopy(Project project)
    {
        // A null CategorySection reaches the default arm here too, so the target path is deleted
        // before the copy.
        return project.CategorySection?.GameCategoryId switch
        {
            (int)CategoryClasses.Mods or (int)CategoryClasses.BlueprintMods or (int)CategoryClasses.UE4SSMods
            => false,
            _ => true,
        };
    }
}
