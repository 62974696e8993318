/*
 * Says whether a folder or a file is selected; Folder is the default value.
 */
namespace Dratavo.Radium.Minecraft.Models
{
    public enum FolderSelectionType
    {
        Folder,
        File
    }
}
