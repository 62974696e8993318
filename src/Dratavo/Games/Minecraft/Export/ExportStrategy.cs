/*
 * Turns a Minecraft game instance into a modpack export by building a manifest from the instance's
 * game version, mod loader, Java preference and selected installed mods, then saving it as
 * manifest.json in a temporary directory. BuildManifestAsync first adds the primary mod loader and
 * then builds the file list. The file list step ends in AddModResourcesIfNeededAsync, which reads
 * the loader list already placed on the manifest, so that order matters. SelectOverrideTargets
 * separately picks the selected leaf entries of the export tree. Each public method looks up the
 * instance by id in the repository at call time.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Dratavo.Domain.Games;
using Dratavo.Domain.Minecraft.ModLoader;
using Dratavo.Domain.Modpacks.Export;
using Dratavo.Domain.Projects;
using Dratavo.Domain.Projects.Files;
using Dratavo.Domain.Settings;
using Dratavo.Games.Minecraft.InstallTasks;
using Dratavo.Logging;
using Dratavo.Radium.Addons;
using Dratavo.Radium.Extensions;
using Dratavo.Radium.Games.Instance;
using Dratavo.Radium.InstallManagement;
using Dratavo.Radium.Minecraft;
using Dratavo.Radium.Modpacks.Export;

namespace Dratavo.Games.Minecraft.Export
{
    internal class ExportStrategy : IConcreteExportStrategy
    {
        private readonly ILogger _logger;
        private readonly IGameInstanceRepository _gameInstanceRepository;
        private readonly ISettingsRepository     _settingsRepository;

        public ExportStrategy(ILogger logger, IGameInstanceRepository gameInstanceRepository, ISettingsRepository settingsRepository)
        {
            _logger = logger;
            _gameInstanceRepository = gameInstanceRepository;
            _settingsRepository     = settingsRepository;
        }

        public GameId GameId => GameId.Minecraft;

        /// <summary>
        /// The method only copies the task's token onto the instance and returns an already
        /// completed task. A null token or an unknown instance id leaves everything unchanged.
        /// </summary>
        public Task TrackTaskProgressAsync(string instanceId, IInstallTask task)
        {
            if (task.Token == null)
            {
                return Task.CompletedTask;
            }

            var instance = _gameInstanceRepository.Get<MinecraftGameInstance>(instanceId);
            if (instance == null)
            {
                return Task.CompletedTask;
            }

            instance.InstallToken = task.Token;

            return Task.CompletedTask;
        }

        public IEnumerable<IProjectInstance> GetProjectInstances(string instanceId)
        {
            var instance = _gameInstanceRepository.Get<MinecraftGameInstance>(instanceId);

            // This returns every installed mod, including disabled or unavailable ones. Filtering
            // for the manifest happens later, in BuildManifestResourcesAsync.
            return instance.InstalledMods;
        }

        public string[] GetExcludedFiles(string instanceId)
        {
            // The list is the same for every instance, because instanceId is not read.
            return new[]
            {
                "minecraftinstance.json",
                "manifest.json",
                "minecraftinstance.json",
                "modlist.html",
                ".fenlalia",
                "usernamecache.json"
            };
        }

        public async Task<ManifestBuildResult> BuildManifestAsync(string instanceId,
            ExportModpackSelectionItem selectionRoot,
            string tempDir,
            string profileName,
            string packageVersion,
            string imagePath, int? recommendedRam = null)
        {
            var instance = _gameInstanceRepository.Get<MinecraftGameInstance>(instanceId);

            //Fetch Java Version Override Preference
            var phasingSettings = _settingsRepository.PhasingSettings;
            // A null settings object counts as disabled, so the manifest's JavaVersion stays null.
            var isPhasingJavaOverrideEnabled = phasingSettings?.PerProfileJavaVersionOverride ?? false;

            int? overrideJavaVersion = null;
            if (isPhasingJavaOverrideEnabled)
            {
                if (instance.JavaVersionOverride == null)
                {
                    // When the preference is on but the instance has no explicit override, the
                    // manifest gets the instance's recommended version.
                    overrideJavaVersion = instance.GetRecommendedJavaVersion();
                }
                else
                {
                    // Each enum value maps to its major version, for example Java17 becomes 17.
                    // Any other value leaves overrideJavaVersion null.
                    switch (instance.JavaVersionOverride)
                    {
                        case JavaVersionOverride.Java8:
                            overrideJavaVersion = 8;
                            break;
                        case JavaVersionOverride.Java17:
                            overrideJavaVersion = 17;
                            break;
                        case JavaVersionOverride.Java21:
                            overrideJavaVersion = 21;
                            break;
                        case JavaVersionOverride.Java25:
                            overrideJavaVersion = 25;
                            break;
                    }
                }
            }
            
            // ModLoaders starts empty so that BuildPrimaryModloader's result can be appended
            // below.
            var manifest = new MinecraftModpackManifest
            {
                Name    = profileName,
                Author  = instance.Author,
                ManifestType = ManifestType.minecraftModpack.ToString(),
                ManifestVersion = 1,
                Version = packageVersion,
                Overrides = "overrides",
                Minecraft = new MinecraftModpackManifestGameSettings
                {
                    Version      = instance.GameVersion,
                    ModLoaders   = new List<MinecraftModpackManifestModloader>(),
                    RecommendedRam = recommendedRam,
                    JavaVersion = overrideJavaVersion
                },
                Image = imagePath
            };

            var baseModloader = BuildPrimaryModloader(instance);
            if (baseModloader != null)
            {
                manifest.Minecraft.ModLoaders.Add(baseModloader);
            }

            // This must run after the loader is added, because AddModResourcesIfNeededAsync
            // returns early when ModLoaders is empty.
            manifest.Files = await BuildManifestResourcesAsync(instance, selectionRoot, manifest);

            // The file is written under the same fixed name that is reported in ManifestFilename.
            var manifestPath = Path.Combine(tempDir, "manifest.json");
            manifest.Save(manifestPath);

            var result = new ManifestBuildResult
            {
                Files            = manifest.Files,
                ManifestFilename = "manifest.json"
            };
            return result;
        }

        public List<ExportModpackSelectionItem> SelectOverrideTargets(string instanceId, ExportModpackSelectionItem selectionRoot, bool excludeJarsFromOverrides = false)
        {
            // The whole tree below the root is flattened. A node is kept only if it has no
            // children, is not disabled, and has IsSelected true or null. When
            // excludeJarsFromOverrides is true, names ending in .jar in any letter case are also
            // dropped, so "Mod.JAR" is excluded. Folder nodes are never returned.
            return selectionRoot.Children
                .SelectNestedChildren(t => t.Children)
                .Where(t =>
                {
                    var isSelected      = t.IsSelected.GetValueOrDefault(true);
                    var isFile          = t.Children.Count == 0;
                    var isEnabled       = !t.IsDisabled;
                    var isValidJarFile  = !excludeJarsFromOverrides || !t.Name.EndsWith(".jar", StringComparison.OrdinalIgnoreCase);
                    return isSelected && isFile && isEnabled && isValidJarFile;
                })
                .ToList();
        }

        private async Task<List<ManifestResource>> BuildManifestResourcesAsync(MinecraftGameInstance instance, ExportModpackSelectionItem selectionRoot, MinecraftModpackManifest manifest)
        {
            Logger.Info("Determining files to include in package");

            var resources = new List<ManifestResource>();

            // A mod is kept only if its installed file is available or has Custom status. A null
            // InstalledFile fails both tests.
            var installedAndAvailableAddons = instance.InstalledMods
                .Where(addon => (addon.InstalledFile?.IsAvailable ?? false) || addon.InstalledFile?.FileStatus == ProjectFileStatus.Custom)
                .Where(addon => addon.PackageType != GameSectionPackageMapPackageType.ShaderPack);  
                // EWS blacklisted ShaderPack as a non trackable addon, so we want to remove these from the manifest for now.
                
            var deselectedItems = selectionRoot.Children
                .SelectNestedChildren(t => t.Children)
                .Where(t => t.IsSelected == false);                                                                                   
            
            // A mod is dropped when an explicitly deselected node (IsSelected == false, not null)
            // has a Path exactly equal to its InstalledFilePath. Unselected-by-default (null)
            // nodes never remove anything.
            var filteredAddons = installedAndAvailableAddons.Where(
                item => deselectedItems.All(deselected => deselected.Path != item.InstalledFilePath));           
            
            // Required follows the mod's enabled state, so disabled mods still appear in the list
            // but are marked not required.
            resources.AddRange(filteredAddons.Select(addon => new ManifestResource
            {
                ProjectID = addon.ModID,
                FileID    = addon.InstalledFile.Id,
                Required  = addon.GetIsEnabled(),
                IsLocked  = addon.GetIsLocked(),
            }));

            resources = await AddModResourcesIfNeededAsync(instance, resources, manifest);

            return resources;
        }

        private async Task<List<ManifestResource>> AddModResourcesIfNeededAsync(MinecraftGameInstance instance, List<ManifestResource> resources, MinecraftModpackManifest manifest)
        {
            if (manifest.Minecraft.ModLoaders.Count == 0)
            {
                return resources;
            }

            // Only the first loader is used, and BuildPrimaryModloader adds at most one.
            var modloader    = manifest.Minecraft.ModLoaders.First();
            var modloaderType = MinecraftModloaderHelpers.GetModloaderTypeFromName(modloader.ID);

            // If the resources already contain the Fabric or Quilt API project, the list is
            // returned unchanged, so the API mod is not added twice.
            var hasForgeApiFiles = resources.Any(item => item.ProjectID is AddonConstants.kFabricApiModpackId or AddonConstants.kQuiltApiModpackId);
            if (hasForgeApiFiles)
            {
                return resources;
            }

            // Loader types with no associated API project id get no extra entry.
            if (!MinecraftModloaderHelpers.TryGetModloaderApiProjectId(modloaderType, out var apiModId))
            {
                return resources;
            }

            // Quilt may use non-release files, while every other loader type asks for release
            // files only.
            var doReleaseOnly = modloaderType != ModLoaderType.Quilt;
            var modFile       = await MinecraftInstallTaskHelper.GetLatestModFileAsync(instance, apiModId, modloaderType, doReleaseOnly);
            // A failed lookup only logs a warning. The export goes on without the API mod.
            if (modFile == null)
            {
                _logger.Warn($"Unable to find modloader {modloaderType} suitable file. Project: {apiModId}, Game Version {instance?.GameVersion}, Release Type {instance?.PreferenceReleaseType}");
                return resources;
            }

            // The added API entry is always Required, and IsLocked keeps its default value.
            resources.Add(new ManifestResource
            {
                ProjectID = apiModId,
                FileID    = modFile.Id,
                Required  = true,
            });

            return resources;
        }

        private MinecraftModpackManifestModloader BuildPrimaryModloader(MinecraftGameInstance instance)
        {
            // An instance without a base mod loader gets no loader entry, which also skips the API
            // mod step later.
            if (instance.BaseModLoader == null)
            {
                return null;
            }

            var modloader = new MinecraftModpackManifestModloader
            {
                Primary = true,
                ID      = instance.BaseModLoader.Name
            };

            // For Fabric and Quilt the ID is replaced by ExtractModLoaderName's result. Other
            // loader types keep the instance's full loader name.
            var type = MinecraftModloaderHelpers.GetModloaderTypeFromName(modloader.ID);
            if (type == ModLoaderType.Fabric || type == ModLoaderType.Quilt)
            {
                modloader.ID = MinecraftModloaderHelpers.ExtractModLoaderName(modloader.ID);
            }

            return modloader;
        }
    }
}
