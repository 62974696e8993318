using Dratavo.Domain.Games;

namespace Dratavo.Domain.IO
{
    /// <summary>
    /// Both calls return a path: the untarred folder or the written tar file.
    /// </summary>
    public interface IDeltaDiffTarService
    {
        /// <returns>Untarred directory path</returns>
        string Untar(string filePath); 
        /// <returns>Tarred file path</returns>
        string Tar(string inputPath, string outputPath,string extension);
    }
}
