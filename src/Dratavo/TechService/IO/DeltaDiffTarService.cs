/*
 * Wraps the archive service's tar calls for delta-diff packages. Untar extracts into a newly named
 * temp directory and returns its path for the caller to use and remove. Tar writes a directory
 * into an archive with sorted entries and a fixed timestamp.
 */
using System;
using System.IO;
using System.Linq;
using Dratavo.Compression.Zip;
using Dratavo.Domain.IO;

namespace Dratavo.TechService.IO;

public class DeltaDiffTarService : IDeltaDiffTarService
{
    private readonly IFileArchiveService _fileArchiveService;

    public DeltaDiffTarService(IFileArchiveService fileArchiveService)
    {
        _fileArchiveService = fileArchiveService;
    }

    public string Untar(string filePath)
    {
        var tempFilePath = Path.Combine(Common.IO.Utility.TempPath, Common.IO.Utility.UniqueNumber.ToString());
        try
        {
            _fileArchiveService.UntarFile(filePath, tempFilePath);
        }
        catch (Exception)
        {
            // A failed extraction may leave a partial directory, so it is removed here. Cleanup
            // errors are swallowed so that the bare throw rethrows the original extraction
            // exception with its stack.
            try
            {
                if (Directory.Exists(tempFilePath))
                {
                    Directory.Delete(tempFilePath, true);
                }
            }
            catch
            {
                // ignore
            }
            throw;
        }

        return tempFilePath;
    }

    public string Tar(string inputPath, string outputPath, string extension)
    {
        var inputDir = new DirectoryInfo(inputPath);
        // ChangeExtension replaces any existing extension: outputPath "patch.tmp" with extension
        // "dd" gives "patch.dd".
        var outputFile = Path.ChangeExtension(outputPath, extension);
        var outputFileInfo = new FileInfo(outputFile);
        // Ordinal sorting and a constant modification time keep entry order and timestamps the
        // same between runs for the same input files.
        var files = inputDir.GetAllFilePaths().OrderBy(path => path, StringComparer.Ordinal).ToList();
        var fixedModTime = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Unspecified);
        
        _fileArchiveService.TarFile(outputFileInfo, inputDir, files, fixedModTime);
        
        return outputFile;
    }
}
