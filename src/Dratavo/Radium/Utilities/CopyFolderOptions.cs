/*
 * Holds the options for a folder copy or move. Every flag defaults to false and the exclusion list
 * starts empty.
 */
using System.Collections.Generic;

namespace Dratavo.Radium.Utilities
{
    public class CopyFolderOptions
    {
        private readonly List<string> _exclusions = null;
        /// <summary>
        /// This is a read-only reference, so callers add exclusions to the returned list rather
        /// than replacing it.
        /// </summary>
        public List<string> Exclusions { get { return _exclusions; } }

        public bool IgnoreExceptions { get; set; }

        public bool IsMoveOperation { get; set; }

        public bool MoveDeletesFolders { get; set; }

        public CopyFolderOptions()
        {
            IgnoreExceptions = false;
            IsMoveOperation = false;
            _exclusions = new List<string>();
            MoveDeletesFolders = false;
        }
    }
}
