/*
 * Carries the outcome of a fingerprint lookup as two lists of FingerprintMatch, exact and partial,
 * plus an IsCacheBuilt flag. The values are fixed at construction, and the lists are kept as the
 * references passed in.
 */
using System.Collections.Generic;


namespace Dratavo.Domain.Projects.Files.Fingerprint
{
    public class FingerprintMatchResult
    {
        #region Constructors

        private FingerprintMatchResult()
        {
        }

        public FingerprintMatchResult(bool isCacheBuilt, List<FingerprintMatch> exactMatches, List<FingerprintMatch> partialMatches)
        {
            IsCacheBuilt = isCacheBuilt;
            ExactMatches = exactMatches;
            PartialMatches = partialMatches;
        }

        #endregion

        #region Properties

        public bool IsCacheBuilt { get; private set; }
        public List<FingerprintMatch> ExactMatches { get; private set; }
        public List<FingerprintMatch> PartialMatches { get; private set; }

        #endregion
    }
}
