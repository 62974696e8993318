/*
 * Outcome of a fingerprint lookup: exact and partial matches in separate lists plus the
 * IsCacheBuilt flag. All three are set once by the constructor, and the lists are kept by
 * reference.
 */
using System.Collections.Generic;

namespace Dratavo.Domain.Mods.Fingerprint
{
    public class FingerprintMatchResult
    {
        private FingerprintMatchResult()
        {

        }

        public FingerprintMatchResult(bool isCacheBuilt, List<FingerprintMatch> exactMatches, List<FingerprintMatch> partialMatches)
        {
            IsCacheBuilt = isCacheBuilt;
            ExactMatches = exactMatches;
            PartialMatches = partialMatches;
        }

        public bool IsCacheBuilt { get; private set; }

        public List<FingerprintMatch> ExactMatches { get; private set; }

        public List<FingerprintMatch> PartialMatches { get; private set; }

    }
}
