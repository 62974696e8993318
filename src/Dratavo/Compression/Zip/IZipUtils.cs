/*
 * Contract for archive work: extracting zip, tar and 7-zip files, removing entries given a prefix,
 * building zips from a folder or an item list, and adding a folder's contents to an existing zip.
 * ZipUtils's static methods forward to implementations of it.
 */
using System.Collections.Generic;
using System.IO;

namespace Dratavo.Compression.Zip
{
    public interface IZipUtils
    {
        void ExtractZip(FileInfo zip, DirectoryInfo destination, ZipUtils.UnzipProgressHandler progressHandler = null);
        void ExtractTar(FileInfo zip, DirectoryInfo destination);
        void Extract7Zip(FileInfo sevenZip, DirectoryInfo destination);
        void DeleteEntries(FileInfo zip, string prefix);
        void Zip(DirectoryInfo source, FileInfo destination, ZipUtils.ZipFileProcessHandler fileProcessHandler = null, ZipUtils.ZipFileCompletedHandler fileCompletedHandler = null, ZipUtils.ZipSaveProgressHandler saveProgressHandler = null, ZipUtils.ZipErrorHandler errorHandler = null);
        void ZipFiles(string filename, IEnumerable<ZipItem> zipItems);
        void AddFolderContentsToZip(FileInfo zip, DirectoryInfo dirToInject);
    }
}
