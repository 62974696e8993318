namespace Dratavo.Domain.IO
{
    /// <summary>
    /// Describes an entry in an archive.
    /// </summary>
    public class ZipEntryInfo
    {
        /// <summary>
        /// The relative path of the entry.
        /// </summary>
        public string Path { get; set; }

        /// <summary>
        /// Whether or not the entry represents a directory.
        /// </summary>
        public bool IsDirectory { get; set; }
    }
}
