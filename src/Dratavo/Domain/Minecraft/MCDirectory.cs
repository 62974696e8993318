/*
 * Folder names for Minecraft install, instance, version, library, download, backup, export, Java
 * runtime and profile image directories. Case varies between them, as in Install versus versions,
 * and matters on case-sensitive file systems.
 */
namespace Dratavo.Domain.Minecraft
{
    public static class MCDirectory
    {
        public const string InstallDirectoryName = "Install";
        public const string InstanceDirectoryName = "Instances";

        public const string VersionDirectoryName = "versions";
        public const string LibraryDirectoryName = "libraries";

        public const string DownloadDirectoryName = "Downloads";
        public const string BackupDirectoryName = "Backups";
        public const string ExportDirectoryName = "Export";

        public const string JavaRuntimeDirectoryName = "java";
        public const string ProfileImageDirectoryName = "profileImage";
    }
}
