/*
 * Holds a delta-diff record, as returned by IProjectFileDeltaDiffRepository.GetAsync, whose
 * private setters let outside code read but not assign its values.
 */
using System.Collections.Generic;

namespace Dratavo.Domain.Projects.Files.DeltaDiff
{
    public class ProjectFileDeltaDiff
    {
        public int Id { get; private set; }
        public int GameId { get; private set; }
        public int ModId { get; private set; }
        public int OldFileId { get; private set; }
        public int NewFileId { get; private set; }
        /// <summary>
        /// A raw int, so no set of allowed values is enforced here.
        /// </summary>
        public int Status { get; private set; }
        public string DownloadUrl { get; private set; }
        public string FileName { get; private set; }
        /// <summary>
        /// Both dates are kept as strings, so no parsing or format checking happens in this class.
        /// </summary>
        public string DateCreated { get; private set; }
        public string DateModified { get; private set; }
        public long FileLength { get; private set; }
        public long FileSizeOnDisk { get; private set; }
        /// <summary>
        /// Has no initializer, so it holds null until assigned.
        /// </summary>
        public IEnumerable<FileHash> Hashes { get; private set; }
    }
}
