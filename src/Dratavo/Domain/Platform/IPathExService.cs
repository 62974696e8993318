using Dratavo.Domain.Mods.Files;

namespace Dratavo.Domain.Platform
{
    /// <summary>
    /// Path checks for mod modules relative to a root mods folder.
    /// </summary>
    public interface IPathExService
    {
        void RemoveReadOnlyAttributeFromPath(string path);

        /// <summary>
        /// Reports whether the folder can be written to.
        /// </summary>
        bool HasWriteAccessToFolder(string folderPath);

        /// <summary>
        /// Returns whether or not the module's path exists within the rootAddonPath.
        /// </summary>
        bool PathExistsOnDisk(ModFileModule module, string rootAddonPath);

        /// <summary>
        /// Returns whether or not the module's path is set to Readonly.
        /// </summary>
        bool IsWorkingCopy(ModFileModule module, string rootPath);

        /// <summary>
        /// Moves a module to the trash if its path is not within the rootAddonsPath.
        /// </summary>
        void Delete(ModFileModule module, string rootModsFolderPath, bool quickDelete);
        /// <summary>
        /// Compares two paths with the rules of the implementation.
        /// </summary>
        bool IsSamePath(string path1, string path2);
    }
}
