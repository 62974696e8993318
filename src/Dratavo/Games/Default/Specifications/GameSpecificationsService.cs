using Dratavo.Domain.Games;
using Dratavo.Domain.Games.Specifications;
using Dratavo.Domain.Mods;
using Dratavo.Domain.Project;

namespace Dratavo.Games.Default.Specifications {
    /// <summary>
    /// Class that provides the default project specifications for games without
    /// game-specific handling in the application.
    /// </summary>
    internal class GameSpecificationsService : IConcreteGameSpecificationsService {

        /// <remarks>
        /// We don't know what this game's ID is. :)
        /// </remarks>
        public GameId GameId => (GameId) (-1);
        IGameSpecifications IConcreteGameSpecificationsService.GameSpecifications { get; } = new GameSpecifications();


        /// <summary>
        /// Create a project specification from the mod's package type.
        /// </summary>
        public ProjectSpecifications GetProjectSpecifications(Mod project) {
            // Both flags depend only on the package type, so projects with the same type always
            // get equal specifications.
            return new ProjectSpecifications(ShouldUnzip(project), ShouldDeleteTargetPathBeforeCopy(project));
        }

        /// <summary>
        /// Check if this project should be unzipped.
        /// </summary>
        private bool ShouldUnzip(Mod project) {
            // Addons and mod clients are copied as downloaded, without extraction. Every other
            // package type, RootDirectory included, is unzipped.
            if (project.PackageType == GameSectionPackageMapPackageType.NonMinecraftAddon ||
                project.PackageType == GameSectionPackageMapPackageType.NonMinecraftModClient) {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Check if we should delete the project's target path before copying files into the directory.
        /// </summary>
        private bool ShouldDeleteTargetPathBeforeCopy(Mod project) {
            // Only RootDirectory packages clear the target first. Every other type copies over
            // whatever is already there.
            return project.PackageType == GameSectionPackageMapPackageType.RootDirectory;
        }

    }

}
