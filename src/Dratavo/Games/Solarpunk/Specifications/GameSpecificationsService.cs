/*
 * Decides how each Solarpunk project is installed, based on its category section. Projects in the
 * Mods category are unzipped and copied without first deleting the target path. Any other
 * category, and a project whose section or category id is null, is not unzipped and has its target
 * deleted before copying.
 */
using System;
using Dratavo.Domain.Games;
using Dratavo.Domain.Games.Specifications;
using Dratavo.Domain.Projects;

namespace Dratavo.Games.Solarpunk.Specifications
{
    internal enum CategoryClasses
    {
        Mods = 10986,
    }

    internal class GameSpecificationsService : IConcreteGameSpecificationsService
    {
        public GameId GameId => GameId.Solarpunk;

        /// <summary>
        /// Explicit interface implementation, so these specifications are reached only through
        /// IConcreteGameSpecificationsService; each service holds one instance, created when the
        /// service is built.
        /// </summary>
        IGameSpecifications IConcreteGameSpecificationsService.GameSpecifications { get; } = new GameSpecifications();

        public ProjectSpecifications GetProjectSpecifications(Project project)
        {
            if (project is null)
            {
                throw new System.ArgumentNullException(nameof(project));
            }
    
            var unzipProject = ShouldUnzip(project);
            var shouldDeleteBeforeExtraction = ShouldDeleteTargetPathBeforeCopy(project);
    
            return new ProjectSpecifications(unzipProject, shouldDeleteBeforeExtraction);
        }

        private bool ShouldUnzip(Project project)
        {
            // The null-conditional access and the type pattern send a missing section or a null
            // category id to the false at the end.
            if (project.CategorySection?.GameCategoryId is int categoryId)
            {
                switch ((CategoryClasses)categoryId)
                {
                    case CategoryClasses.Mods:
                        return true;
                    default:
                        return false;
                }
            }
            return false;
        }
        
        private bool ShouldDeleteTargetPathBeforeCopy(Project project)
        {
            // Same pattern as ShouldUnzip; a missing section or category id falls through to true.
            if (project.CategorySection?.GameCategoryId is int categoryId)
            {
                switch ((CategoryClasses)categoryId)
                {
                    case CategoryClasses.Mods:
                        return false;
                    default:
                        return true;
                }
            }
            
            return true;
        }
    }
}
