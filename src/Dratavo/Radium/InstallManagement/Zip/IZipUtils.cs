/*
 * Declares zip archive operations that take FileInfo and DirectoryInfo arguments. The arguments
 * marked NotNull must be supplied, while the progress and error callbacks are optional and default
 * to null.
 */
using System.IO;
using JetBrains.Annotations;

namespace Dratavo.Radium.InstallManagement.Zip
{
    public interface IZipUtils
    {
        void ExtractZip([NotNull] FileInfo zip, [NotNull] DirectoryInfo destination, ZipUtils.UnzipProgressHandler progressHandler = null);
        void DeleteEntries([NotNull] FileInfo zip, [NotNull] string prefix);
        void Zip([NotNull] DirectoryInfo source, [NotNull] FileInfo destination, ZipUtils.ZipAddProgressHandler addProgressHandler = null, ZipUtils.ZipSaveProgressHandler saveProgressHandler = null, ZipUtils.ZipErrorHandler errorHandler = null);
        void Inject([NotNull] FileInfo zip, [NotNull] DirectoryInfo dirToInject);
    }
}
