/*
 * Archive file extension constants, written without a leading dot.
 */
namespace Dratavo.Domain.Projects.Files.Download
{
    public static class CompressionFileExtension
    {
        public const string SevenZ = "7z";
        public const string Zip = "zip";
    }
}
