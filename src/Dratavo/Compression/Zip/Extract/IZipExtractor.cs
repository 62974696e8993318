/*
 * Contract for unpacking a zip file's entries into a target folder.
 */
namespace Dratavo.Compression.Zip.Extract
{
    internal interface IZipExtractor
    {
        void Extract(string zipFilePath, string targetFolderPath);
    }
}
