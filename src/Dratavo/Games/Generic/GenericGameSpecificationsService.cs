/*
 * Decides per project whether its files are unzipped and whether the target path is cleared before
 * copying. It does this by checking the project's category class id against the lists in
 * GenericGameOptions. It also exposes a GenericGameSpecifications built from the same options.
 */
using System;
using System.Linq;
using Dratavo.Domain.Games;
using Dratavo.Domain.Games.Specifications;
using Dratavo.Domain.Projects;

namespace Dratavo.Games.Generic {
    /// <summary>
    /// Answers per-project questions for a generic game, from the options in
    /// its manifest.
    /// </summary>
    internal sealed class GenericGameSpecificationsService : IConcreteGameSpecificationsService {
        private readonly GenericGameOptions _options;

        public GameId GameId => _options.GameId;

        public IGameSpecifications GameSpecifications { get; }

        public GenericGameSpecificationsService(GenericGameOptions options) {
            _options = options ?? throw new ArgumentNullException(nameof(options));
            GameSpecifications = new GenericGameSpecifications(options);
        }

        public ProjectSpecifications GetProjectSpecifications(Project project) {
            if (project == null) throw new ArgumentNullException(nameof(project));

            return new ProjectSpecifications(
                shouldUnzip: ShouldUnzip(project),
                shouldDeleteTargetPathBeforeCopy: ShouldDeleteTargetPathBeforeCopy(project));
        }

        private bool ShouldUnzip(Project project) {
            var categoryClassId = project.CategorySection?.GameCategoryId;
            // A project without a category section is never unzipped. Example: with unzip ids {3,
            // 7}, a project in category 7 is unzipped and one in category 5 is not.
            return categoryClassId.HasValue
                && _options.UnzipCategoryClassIds.Contains(categoryClassId.Value);
        }

        private bool ShouldDeleteTargetPathBeforeCopy(Project project) {
            var categoryClassId = project.CategorySection?.GameCategoryId;
            // The default is reversed here: deletion happens unless the category is listed as
            // keep-target-path. So a project without a category section always has its target path
            // deleted first.
            return !categoryClassId.HasValue
                || !_options.KeepTargetPathCategoryClassIds.Contains(categoryClassId.Value);
        }
    }
}
