/*
 * Tells the install step how to handle a Palworld project from its section's game category id.
 * GetProjectSpecifications builds one ProjectSpecifications from two switches over that id. A null
 * project throws, while a project with no category section falls to each switch's default.
 */
using Dratavo.Domain.Games;
using Dratavo.Domain.Games.Specifications;
using Dratavo.Domain.Projects;
using System;

namespace Dratavo.Games.Palworld.Specifications
{
    internal enum CategoryClasses
    {
        PatchPakMods = 6830,
        LuaCodeMods = 6839,
        BlueprintCodeMods = 6840,
        CppCodeMods = 6847,
    };

    internal class GameSpecificationsService : IConcreteGameSpecificationsService
    {
        public GameId GameId => GameId.Palworld;

        IGameSpecifications IConcreteGameSpecificationsService.GameSpecifications { get; }

        public ProjectSpecifications GetProjectSpecifications(Project project)
        {
            if (project == null)
            {
                throw new ArgumentNullException(nameof(project));
            }
            return new ProjectSpecifications(ShouldUnzip(project), ShouldDeleteTargetPathBeforeCopy(project));
        }

        /// <summary>
        /// Unzips PatchPakMods, LuaCodeMods and BlueprintCodeMods. CppCodeMods, any other id or a
        /// missing section gives false.
        /// </summary>
        private bool ShouldUnzip(Project project)
        {
            switch (project.CategorySection?.GameCategoryId)
            {
                case (int)CategoryClasses.PatchPakMods:
                case (int)CategoryClasses.LuaCodeMods:
                case (int)CategoryClasses.BlueprintCodeMods:
                    return true;
            }

            return false;
        }

        /// <summary>
        /// The target is kept only for PatchPakMods and BlueprintCodeMods. Every other case deletes
        /// it first, so a LuaCodeMods project is unzipped and also replaces its target.
        /// </summary>
        private bool ShouldDeleteTargetPathBeforeCopy(Project project)
        {
            switch (project.CategorySection?.GameCategoryId)
            {
                case (int)CategoryClasses.PatchPakMods:
                case (int)CategoryClasses.BlueprintCodeMods:
                {
                    return false;
                }
            }

            return true;
        }
    }
}
