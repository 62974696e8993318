/*
 * Supplies a fixed game specification in which empty files are always fingerprinted.
 */
using Dratavo.Domain.Games.Specifications;

namespace Dratavo.Games.Default.Specifications {
    internal class GameSpecifications : IGameSpecifications {

        /// <summary>
        /// Constant result; no instance state is read.
        /// </summary>
        public bool ShouldFingerprintEmptyFiles => true;

    }

}
