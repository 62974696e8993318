/*
 * Supplies the game-wide rules of a generic game: empty files are never fingerprinted, and the
 * default content folder name comes from its options. Everything else is inherited from
 * DefaultGameSpecifications.
 */
using System;
using Dratavo.Domain.Games;
using Dratavo.Domain.Games.Specifications;
using Dratavo.Domain.Projects;
using Dratavo.Games.Core.Specifications;

namespace Dratavo.Games.Generic {
    /// <summary>
    /// Game-specific rules of a generic game.
    /// </summary>
    internal sealed class GenericGameSpecifications : DefaultGameSpecifications {
        private readonly GenericGameOptions _options;

        public GenericGameSpecifications(GenericGameOptions options) {
            _options = options ?? throw new ArgumentNullException(nameof(options));
        }

        public override bool ShouldFingerprintEmptyFiles => false;

        public override string DefaultContentFolderName => _options.DefaultContentFolderName;
    }
}
