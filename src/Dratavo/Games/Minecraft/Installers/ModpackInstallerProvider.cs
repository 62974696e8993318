/*
 * Base for modpack installer tasks, with a static GetProvider that picks the concrete provider
 * from the manifest.json in an install folder. GetProvider first makes sure the manifest exists,
 * asking the game instance to write one when it is missing. It then parses the manifest type
 * string into ManifestType. The two modpack manifest types go to the factory singleton, while an
 * unparsable or other type yields null, so callers must handle a null provider. Subclasses supply
 * their manifest resources and can read the raw manifest text through ExtractManifestJson.
 */
using Dratavo.Games.Minecraft.InstallTasks;
using Dratavo.Logging;
using Dratavo.Radium.Addons;
using Dratavo.Radium.InstallManagement;
using System;
using System.Collections.Generic;
using System.IO;

namespace Dratavo.Games.Minecraft.Installers {
    public abstract class ModpackInstallerProvider : BaseInstallTask {
        /// <summary>
        /// _instance is null unless the subclass passes one, and _options holds flags such as
        /// Update.
        /// </summary>
        protected IModpackInstance _instance;
        protected ModpackInstallOptions _options;
        public abstract IEnumerable<ManifestResource> GetManifestResources();

        protected ModpackInstallerProvider(
            IInstallTask parentInstallTask,
            IModpackInstance instance = null,
            ModpackInstallOptions options = ModpackInstallOptions.None)
            : base(parentInstallTask)
        {
            _instance = instance;
            _options = options;
        }

        /// <summary>
        /// The constructor sets neither InstallDirectory nor Addon; they stay unset until a caller
        /// or subclass assigns them.
        /// </summary>
        public DirectoryInfo InstallDirectory {
            get;
            set;
        }

        public AddonInstance Addon {
            get;
            set;
        }

        /// <summary>
        /// Method for get the modpack installer based on the ManifestType
        /// </summary>
        public static ModpackInstallerProvider GetProvider(IInstallTask rootInstallTask, MinecraftGameInstance minecraftInstance, DirectoryInfo installDirectory, DirectoryInfo localSourceDirectory, AddonInstance addOn, ModpackInstallOptions options = ModpackInstallOptions.None, bool allowModloaderlessInstalls = false, IReadOnlyList<string> excludedFiles = null, bool? replaceExistingWorlds = null)
        {
            // The manifest is looked up only under this exact name, directly inside
            // installDirectory.
            var manifestPath = Path.Combine(installDirectory.FullName, "manifest.json");

            if (!File.Exists(manifestPath))
            {
                // Asks the instance to write its manifest. The second existence check turns a
                // write that left no file at this path into an exception rather than a null
                // result.
                minecraftInstance.WriteManifestFile();

                if (!File.Exists(manifestPath))
                {
                    throw new Exception("Manifest file does not exist");
                }
            }

            // Parsing ignores case, so a stored type name in any letter case maps to the enum. A
            // null or unknown name returns null instead of throwing.
            if (!Enum.TryParse( Manifest.GetManifestTypeFromFile(manifestPath), true, out ManifestType manifestType))
            {
                return null;
            }

            switch (manifestType)
            {
                case ManifestType.minecraftModpack:
                case ManifestType.minecraftLegacyFTBModpack:
                    // installDirectory is passed as the source and localSourceDirectory as the
                    // backupDirectory, in the factory's parameter order.
                    return MinecraftInstallTaskFactory.Instance.CreateMinecraftModpackInstallerProvider(rootInstallTask,
                                                                                                        installDirectory,
                                                                                                        addOn,
                                                                                                        minecraftInstance,
                                                                                                        localSourceDirectory,
                                                                                                        options,
                                                                                                        allowModloaderlessInstalls,
                                                                                                        excludedFiles,
                                                                                                        replaceExistingWorlds);
                // Any other parsed type is logged and yields null, the same result as a failed
                // parse.
                default:
                    Logger.Error("Manifest Type not found", manifestType);
                    return null;
            }
        }

        /// <summary>
        /// Opens source/manifest.json with FileMode.Open, so a missing file throws. Any error is
        /// logged and rethrown with its original stack, unlike the null results of GetProvider.
        /// </summary>
        protected string ExtractManifestJson(string source) {
            try {
                string filePath = Path.Combine(source, "manifest.json");
                using (FileStream fs = new FileStream(filePath, FileMode.Open))
                using (StreamReader reader = new StreamReader(fs)) {
                    return reader.ReadToEnd();
                }

            } catch (Exception caught) {
                Logger.Error(caught, "Manifest could not be extracted");
                throw;
            }

        }
    }
}
