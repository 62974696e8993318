/*
 * Wraps a set of FileHash entries and answers two questions: whether any entry has a non-blank
 * value, and which entry matches a given hash type.
 */
using System;
using System.Linq;
using System.Collections.Generic;

namespace Dratavo.Domain.Projects.Files.Integrity
{
    public class FileHashes
    {
        #region Constructors

        private FileHash[] Hashes { get; }

        /// <summary>
        /// A null input becomes an empty array, so Hashes is never null after construction and the
        /// null checks below always pass.
        /// </summary>
        public FileHashes(IEnumerable<FileHash> hashes) => Hashes = hashes?.ToArray() ?? new FileHash[] { };

        #endregion

        #region Methods

        /// <summary>
        /// Null entries are tolerated here through the null-conditional access. A null, empty or
        /// whitespace Value does not count as valid.
        /// </summary>
        public bool HasValidHash => Hashes != null && Hashes.Length != 0 && Hashes.Any(hash => !string.IsNullOrWhiteSpace(hash?.Value));

        public FileHash GetFileHash(FileHashType fileHashType)
        {
            if (Hashes == null)
                return null;
            if (Hashes.Length == 0)
                return null;

            // Returns the first entry of the requested type, or null when no entry matches.
            return Hashes.Where(hash => hash.Type == fileHashType)?.FirstOrDefault();
        }

        #endregion
    }
}
