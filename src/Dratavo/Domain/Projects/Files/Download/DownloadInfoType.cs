/*
 * Byte-backed download kinds numbered 1 to 3, leaving 0 unnamed.
 */
namespace Dratavo.Domain.Projects.Files.Download
{
    public enum DownloadInfoType : byte
    {
        Default = 1,
        Diff = 2,
        Compression7z = 3
    }
}
