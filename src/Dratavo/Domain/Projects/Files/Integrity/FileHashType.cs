namespace Dratavo.Domain.Projects.Files.Integrity
{
    /// <summary>
    /// Possible hash encryption methods for a file.
    /// </summary>
    public enum FileHashType
    {
        /// <summary>
        /// The numbers pick the hash algorithm and must stay fixed.
        /// </summary>
        SHA1 = 1,

        MD5 = 2
    }
}
