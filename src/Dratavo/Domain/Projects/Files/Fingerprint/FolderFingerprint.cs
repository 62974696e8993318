/*
 * Associates a folder name with a sequence of long fingerprints. The sequence is stored as the
 * IEnumerable passed in, so a deferred query is evaluated again each time it is enumerated.
 */
using System.Collections.Generic;

namespace Dratavo.Domain.Projects.Files.Fingerprint
{
    public class FolderFingerprint
    {
        #region Constructors

        private FolderFingerprint()
        { }

        public FolderFingerprint(string folderName, IEnumerable<long> fingerprints)
        {
            Foldername = folderName;
            Fingerprints = fingerprints;
        }

        #endregion

        #region Properties

        public string Foldername { get; private set; }
        public IEnumerable<long> Fingerprints { get; private set; }

        #endregion
    }
}
