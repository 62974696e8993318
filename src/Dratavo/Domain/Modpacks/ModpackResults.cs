namespace Dratavo.Domain.Modpacks
{
    /// <summary>
    /// Data in preparation of installing a modpack.
    /// </summary>
    public class ModpackInstallPrepareResult
    {
        /// <summary>
        /// Gets or sets the instance id.
        /// </summary>
        public string InstanceId { get; set; }

        /// <summary>
        /// Gets or sets the game id.
        /// </summary>
        public int GameId { get; set; }

        /// <summary>
        /// Gets or sets the install path.
        /// </summary>
        public string InstallPath { get; set; }

        /// <summary>
        /// Gets or sets the name of the instance.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the path to the profile image.
        /// </summary>
        public string ProfileImagePath { get; set; }

        /// <summary>
        /// Gets or sets the file id of the modpack.
        /// </summary>
        public int FileId { get; set; }

        /// <summary>
        /// Gets or sets the download url.
        /// </summary>
        public string DownloadUrl { get; set; }

        /// <summary>
        /// Gets or sets whether there is a valid hash.
        /// </summary>
        public bool HasValidHash { get; set; }

        /// <summary>
        /// Gets or sets the modpack title for nested installs.
        /// </summary>
        public string Title { get; set; }

        /// <summary>
        /// Gets or sets the modpack author for nested installs.
        /// </summary>
        public string Author { get; set; }

        /// <summary>
        /// Gets or sets the modpack thumbnail url for nested installs.
        /// </summary>
        public string ThumbnailUrl { get; set; }

        /// <summary>
        /// Gets or sets the modpack file name for nested installs.
        /// </summary>
        public string FileName { get; set; }
    }

    /// <summary>
    /// The result of a CreateCustomInstance request.
    /// </summary>
    public class CreateCustomInstanceResult
    {
        /// <summary>
        /// The instance id of the newly created instance.
        /// </summary>
        public string InstanceId { get; set; }

        /// <summary>
        /// The name of the instance.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// The install directory of the instance.
        /// </summary>
        public string InstallPath { get; set; }

        /// <summary>
        /// The relative path to the profile image of the instance.
        /// </summary>
        public string ProfileImagePath { get; set; }
    }

    /// <summary>
    /// Prepare result for a modpack update.
    /// </summary>
    public class ModpackUpdatePrepareResult
    {
        /// <summary>
        /// Gets or sets the game id.
        /// </summary>
        public int GameId { get; set; }

        /// <summary>
        /// Gets or sets the addon id of the modpack.
        /// </summary>
        public int ProjectId { get; set; }

        /// <summary>
        /// Gets or sets the file id of the modpack.
        /// </summary>
        public int FileId { get; set; }

        /// <summary>
        /// Gets or sets the name of this instance.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the path to the installation.
        /// </summary>
        public string InstallPath { get; set; }

        /// <summary>
        /// Gets or sets the profile image path of the instance.
        /// </summary>
        public string ProfileImagePath { get; set; }

        /// <summary>
        /// Gets or sets the title associated with the modpack.
        /// </summary>
        public string Title { get; set; }

        /// <summary>
        /// Gets or sets the author name associated with the modpack.
        /// </summary>
        public string Author { get; set; }

        /// <summary>
        /// Gets or sets the thumbnail URL associated with the modpack.
        /// </summary>
        public string ThumbnailUrl { get; set; }

        /// <summary>
        /// Gets or sets the file name associated with the modpack file.
        /// </summary>
        public string FileName { get; set; }
    }

    /// <summary>
    /// File data for a modpack. Id is the file id, with the name, download URL and hash flag
    /// alongside; all are plainly settable with no checks.
    /// </summary>
    public class ModpackFileResult
    {
        /// <summary>
        /// Defaults to 0 when not assigned.
        /// </summary>
        public int Id { get; set; }
        public string FileName { get; set; }
        public string DownloadUrl { get; set; }
        /// <summary>
        /// This is only a flag; the class carries no hash value to check against.
        /// </summary>
        public bool HasValidHash { get; set; }
    }

    /// <summary>
    /// Both values are strings with no format enforced here, and both stay null until set.
    /// </summary>
    public class ModpackBackupResult
    {
        public string BackupPath { get; set; }
        public string Snapshot { get; set; }
    }

    /// <summary>
    /// The result of a ResolveMcInstancePaths request.
    /// </summary>
    public class ResolveMcInstancePathsResult
    {
        /// <summary>
        /// Gets the path to the instance install directory.
        /// </summary>
        public string InstallPath { get; set; }

        /// <summary>
        /// Gets the path to the instance profile image.
        /// </summary>
        public string ProfileImagePath { get; set; }
    }

    /// <summary>
    /// Version and IsVanilla are set independently; nothing here ties one to the other.
    /// </summary>
    public class ResolveModLoaderVersionResult
    {
        public string Version { get; set; }
        public bool IsVanilla { get; set; }
    }
}
