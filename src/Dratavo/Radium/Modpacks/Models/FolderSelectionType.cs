/*
 * Enumerates the two kinds of selection entry: a folder or a file.
 */
namespace Dratavo.Radium.Modpacks.Models
{
    public enum FolderSelectionType
    {
        Folder,
        File
    }
}
