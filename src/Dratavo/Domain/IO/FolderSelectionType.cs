/*
 * Tells whether a node in the export selection tree stands for a folder or a file.
 */
namespace Dratavo.Domain.IO
{
    public enum FolderSelectionType
    {
        Folder,
        File
    }
}
