namespace Dratavo.Domain.Projects.Files.Download
{
    /// <summary>
    /// Contains information used to download a file.
    /// </summary>
    public class DownloadDetails
    {
        /// <summary>
        /// Gets the type of download.
        /// </summary>
        public DownloadInfoType Type { get; set; }

        /// <summary>
        /// Gets the file length in bytes.
        /// </summary>
        public long FileLength { get; set; }

        /// <summary>
        /// Gets the file size on disk in bytes.
        /// </summary>
        public long FileSizeOnDisk { get; set; }

        /// <summary>
        /// Gets the hashes for the file to download if available.
        /// </summary>
        public FileHash[] Hashes { get; set; }

        /// <summary>
        /// Gets the url from where the file can be downloaded.
        /// </summary>
        public string DownloadUrl { get; set; }

        /// <summary>
        /// Gets any extra json data.
        /// </summary>
        public string ExtraJsonData { get; set; }
    }
}
