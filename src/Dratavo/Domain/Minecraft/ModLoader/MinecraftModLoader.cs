using System;

namespace Dratavo.Domain.Minecraft.ModLoader
{
    /// <summary>
    /// Modloader index.
    /// </summary>
    public class MinecraftModLoaderIndex
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="MinecraftModLoaderIndex"/> class.
        /// </summary>
        public MinecraftModLoaderIndex()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="MinecraftModLoaderIndex"/> class.
        /// </summary>
        public MinecraftModLoaderIndex(string name, string gameVersion, bool latest, bool recommended, DateTime dateModified)
        {
            // Values are stored as given. Latest and Recommended are separate flags, so one entry
            // may have both set, and DateModified keeps whatever Kind the caller passed. The
            // parameterless constructor leaves every member at its default: null strings, false
            // flags and DateTime.MinValue.
            this.Name = name;
            this.GameVersion = gameVersion;
            this.Latest = latest;
            this.Recommended = recommended;
            this.DateModified = dateModified;
        }

        /// <summary>
        /// Gets the name of the modloader index.
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        /// Gets the minecraft game version the modloader index is for.
        /// </summary>
        public string GameVersion { get; private set; }

        /// <summary>
        /// Whether or not this modloader version index is currently the latest version for this game version.
        /// </summary>
        public bool Latest { get; private set; }

        /// <summary>
        /// Whether or not this modloader version index is currently the recommended version for this game version.
        /// </summary>
        public bool Recommended { get; private set; }

        /// <summary>
        /// Last date modified.
        /// </summary>
        public DateTime DateModified { get; private set; }
    }

    /// <summary>
    /// Version of a modloader including installation/launch information.
    /// </summary>
    public class MinecraftModLoaderVersion
    {
        /// <summary>
        /// Gets the forge version.
        /// </summary>
        public string ForgeVersion { get; private set; }

        /// <summary>
        /// Gets the display name of the modloader version.
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        /// Gets the type of the modloader.
        /// </summary>
        public ModLoaderType Type { get; private set; }

        /// <summary>
        /// Gets the download location for the modloader.
        /// </summary>
        public string DownloadUrl { get; private set; }

        /// <summary>
        /// Gets the file name of the modloader.
        /// </summary>
        public string Filename { get; private set; }

        /// <summary>
        /// Gets the install method for the modloader type.
        /// </summary>
        public ModLoaderInstallMethod InstallMethod { get; private set; }

        /// <summary>
        /// Gets whether or not this modloader version is currently the latest version for its parent game version.
        /// </summary>
        public bool Latest { get; private set; }

        /// <summary>
        /// Gets whether or not this modloader version is currently the recommended version for its parent game version.
        /// </summary>
        public bool Recommended { get; private set; }

        /// <summary>
        /// Gets or sets the modloader version's generate json from the installer.
        /// </summary>
        public string VersionJson { get; set; }

        /// <summary>
        /// Gets the location the forge version should install libraries to.
        /// </summary>
        public string LibrariesInstallLocation { get; private set; }

        /// <summary>
        /// Gets the version of minecraft this modloader version
        /// should be installed/run with.
        /// </summary>
        public string MinecraftVersion { get; private set; }

        /// <summary>
        /// Gets the use serverJar flags json the installer may also contain.
        /// </summary>
        public string AdditionalFilesJson { get; private set; }

        /// <summary>
        /// Gets the install_profile.json the installer contains.
        /// </summary>
        public string InstallProfileJson { get; private set; }
    }
}
