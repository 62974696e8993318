using Dratavo.Domain.Projects.Files;

namespace Dratavo.Domain.IO
{
    public interface IPathExService
    {
        void RemoveReadOnlyAttributeFromPath(string path);
        bool HasWriteAccessToFolder(string folderPath);
        /// <summary>
        /// The module is checked under the given root, so the same module can be tested under
        /// different roots.
        /// </summary>
        bool PathExistsOnDisk(ModFileModule module, string rootAddonPath);
        bool IsWorkingCopy(ModFileModule module, string rootPath);
        /// <summary>
        /// quickDelete is required, with no default, so every caller must choose.
        /// </summary>
        void Delete(ModFileModule module, string rootModsFolderPath, bool quickDelete);
        bool IsSamePath(string path1, string path2);
        /// <returns>the full path of the folder. If no folder is needed due to not file conflicts, the folder will not be created just the path will be returned.</returns>
        string GetAvailableFolderPath(string dirPath, string fileName);
    }
}
