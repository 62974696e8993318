using System.IO;

namespace Dratavo.Domain.Projects.Files.DeltaDiff
{
    /// <summary>Functional bindings for the DeltaDiff native library</summary>
    /// <remarks>Platform specific and should be compiled by each native host - i.e. Win, Mac.</remarks>
    public interface IDeltaDiffService
    {
        /// <summary>
        /// Applies the patch to the file and writes the result to outputFile.
        /// </summary>
        void Apply(FileInfo file, FileInfo patch, FileInfo outputFile);
    }
}
