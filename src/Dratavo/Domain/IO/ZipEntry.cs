namespace Dratavo.Domain.IO
{
    /// <summary>
    /// Describes a file that should be included in an archive.
    /// </summary>
    public class ZipEntry
    {
        /// <summary>
        /// Gets the name of the file when added to the archive, regardless of
        /// the source file's name.
        /// This is also the path relative to the archive that the file should reside.
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        /// Gets the source of the file to be added.
        /// </summary>
        public string SourcePath { get; private set; }

        /// <summary>
        /// Gets whether or not the <see cref="ZipEntry"/> represents a directory.
        /// </summary>
        public bool IsDirectory { get; private set; }

        /// <summary>
        /// Gets the archive path relative to the outer archive root. If <see cref="IsDirectory"/> this should
        /// contain another slash so it can be easily combined with a <see cref="Name"/> into a full file path.
        /// </summary>
        public string ArchivePath { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="ZipEntry"/> class.
        /// </summary>
        public ZipEntry(string name, string sourcePath, string archivePath = null, bool isDirectory = false)
        {
            // name and sourcePath are not checked; null is stored as given.
            this.Name = name;
            this.SourcePath = sourcePath;
            // Null becomes empty, so ArchivePath is never null and can be joined with Name without
            // a null check. For example, "config/" plus "a.txt" gives "config/a.txt".
            this.ArchivePath = archivePath ?? string.Empty;
            this.IsDirectory = isDirectory;
        }
    }
}
