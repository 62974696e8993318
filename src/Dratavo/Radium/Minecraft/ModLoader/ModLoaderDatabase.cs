/*
 * Keeps a local cache of mod loader index entries keyed by loader name, fills it from the addon
 * service client, and turns those entries into installable mod loader versions. Loader ids from a
 * modpack manifest are matched against the cached entries. The full version is then fetched from
 * the service by name. GetInstaller picks an installer provider from the version's install method,
 * after optionally rewriting its version JSON from the user's Minecraft settings. The refresh flow
 * comes from the base database, which this class feeds through the overridden remote fetch, item
 * processing, timestamp and last-updated members.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using FenlaLia.Contract;
using Dratavo.Domain.Minecraft.ModLoader;
using Dratavo.Domain.Platform;
using Dratavo.Logging;
using Dratavo.Radium.Addons;
using Dratavo.Radium.InstallManagement;
using Dratavo.Radium.Minecraft.Events;
using Dratavo.Radium.Minecraft.Exceptions;
using Dratavo.Radium.Minecraft.Installers;
using Dratavo.Radium.Minecraft.Models;
using Dratavo.Server.Communication;
using Newtonsoft.Json;

namespace Dratavo.Radium.Minecraft.ModLoader
{
    /// <summary>
    /// This object represents the mod loader and its gameversions available for Minecraft.
    /// </summary>
    public class ModLoaderDatabase : BaseAddonServiceDatabase<string, MinecraftModLoaderIndex, MinecraftModLoaderIndex>, IModLoaderRepository
    {
        /// <summary>
        /// Stays null until SetInstance is called, so Instance returns null before that and
        /// afterwards returns whichever object was set last.
        /// </summary>
        private static ModLoaderDatabase _instance;

        /// <summary>
        /// A static reference to this instance, a little bit hacky.
        /// </summary>
        public static ModLoaderDatabase Instance => _instance;

        private readonly ILogger _logger;
        private readonly IAddonServiceClient _addonServiceClient;
        private readonly IFileSystemService _fileSystemService;
        private readonly ForgeInstallerProvider_v1.Factory _forgeInstallerProviderV1Factory;
        private readonly ForgeInstallerProvider_v2.Factory _forgeInstallerProviderV2Factory;
        private readonly NeoForgeInstallerProvider.Factory _neoForgeInstallerProviderFactory;

        /// <summary>
        /// Instantiates a new ModLoaderDatabase.
        /// </summary>
        public ModLoaderDatabase(ILogger logger, IAddonServiceClient addonServiceClient,
            IFileSystemService fileService,
            ForgeInstallerProvider_v1.Factory forgeInstallerProviderV1Factory,
            ForgeInstallerProvider_v2.Factory forgeInstallerProviderV2Factory,
            NeoForgeInstallerProvider.Factory neoForgeInstallerProviderFactory) : base(null)
        {
            _logger = logger;
            _addonServiceClient = addonServiceClient;
            _fileSystemService = fileService;
            _forgeInstallerProviderV1Factory = forgeInstallerProviderV1Factory;
            _forgeInstallerProviderV2Factory = forgeInstallerProviderV2Factory;
            _neoForgeInstallerProviderFactory = neoForgeInstallerProviderFactory;
        }

        /// <summary>
        /// Sets the provided instance as the global one within the class.
        /// </summary>
        /// <param name="modLoaderDatabase">The instance to set as the global.</param>
        public static void SetInstance(ModLoaderDatabase modLoaderDatabase)
        {
            _instance = modLoaderDatabase;
        }

        /// <summary>
        /// Converts the provided manifest <see cref="MinecraftModpackManifest"/> into a handled <see cref="Domain.Minecraft.ModLoader.MinecraftModLoaderVersion"/>.
        /// </summary>
        /// <param name="manifest">The manifest to convert from.</param>
        public async Task<Domain.Minecraft.ModLoader.MinecraftModLoaderVersion> ConvertFromManifestModLoaderAsync(MinecraftModpackManifest manifest)
        {
            // An empty loader list means a vanilla instance, so null is returned instead of an
            // error.
            if (manifest.Minecraft.ModLoaders.Count == 0)
            {
                Logger.Info("Mainifest has no modloader. Defaulting to Vanilla.", manifest);
                return null;
            }

            // First throws if no loader is marked primary; if several are, the earliest one in the
            // list wins.
            var loader = manifest.Minecraft.ModLoaders.First(l => l.Primary == true);
            Domain.Minecraft.ModLoader.MinecraftModLoaderIndex modLoaderIndex;

            var modLoaders = (await GetCollectionAsync()).Values;
            var gameVersion = manifest.Minecraft.Version;

            // Normalizing with the game version lets the two special ids choose by flag and game
            // version, while every other id is matched by exact name.
            var id = MinecraftModloaderHelpers.NormalizeLoaderId(loader.ID, gameVersion);
            switch (id)
            {
                case "forge-latest":
                    // For example, manifest version "1.20.1" with "forge-latest" picks the first
                    // cached index whose GameVersion equals "1.20.1" and whose Latest flag is set.
                    modLoaderIndex = modLoaders.FirstOrDefault(p => p.GameVersion.Equals(gameVersion) && p.Latest);
                    break;
                case "forge-recommended":
                    modLoaderIndex = modLoaders.FirstOrDefault(p => p.GameVersion.Equals(gameVersion) && p.Recommended);
                    break;
                default:
                    // string.Equals here is ordinal and case-sensitive, so the normalized id must
                    // match the cached Name exactly.
                    modLoaderIndex = modLoaders.FirstOrDefault(p => p.Name.Equals(id));
                    break;
            }

            // Any id with no cached match, including a special id with no flagged entry for that
            // game version, aborts the import as an unsupported mod loader.
            if (modLoaderIndex == null)
            {
                var message = "Failed to get mod loader, check manifest!";
                Logger.Error(message, manifest);
                throw new InstanceImportException(null, ModpackImportCode.UnsupportedImportModloader, message);
            }

            // The cached index only supplies the name; the full version, with its install method
            // and version JSON, comes from the service.
            return await _addonServiceClient.GetModloaderAsync(modLoaderIndex.Name);
        }

        /// <summary>
        /// Gets the mod loader version for the supplied index, or null if no index is given.
        /// </summary>
        public async Task<Domain.Minecraft.ModLoader.MinecraftModLoaderVersion> GetModLoaderAsync(Domain.Minecraft.ModLoader.MinecraftModLoaderIndex index)
        {
            // A null index stands for vanilla, matching the null returned for manifests without a
            // loader.
            if (index == null)
                return null;
            return await _addonServiceClient.GetModloaderAsync(index.Name);
        }

        /// <summary>
        /// Returns the installer for the supplied modloader information.
        /// </summary>
        /// <param name="modLoader">The Minecraft ModLoader version to install</param>
        /// <param name="rootInstallTask">The Install task requesting installation of the Modloader.</param>
        /// <returns>The corresponding <see cref="ModloaderInstallerProvider"/></returns>
        public ModloaderInstallerProvider GetInstaller(IInstallTask rootInstallTask, Domain.Minecraft.ModLoader.MinecraftModLoaderVersion modLoader, MinecraftGameInstance instance)
        {
            // The version JSON is rewritten before any provider is built, so each provider
            // receives the settings-adjusted JSON.
            modLoader = OverrideModLoader(modLoader);

            // Every failure, including an unknown install method or a failing factory, is logged
            // and turned into a null result, so callers must check for null.
            try
            {
                switch (modLoader.InstallMethod)
                {
                    case Domain.Minecraft.ModLoader.ModLoaderInstallMethod.Forge_v1:
                        return _forgeInstallerProviderV1Factory(rootInstallTask, modLoader, instance);
                    case Domain.Minecraft.ModLoader.ModLoaderInstallMethod.Forge_v2:
                        // Forge_v2 is built directly, while Forge_v3 goes through the
                        // ForgeInstallerProvider_v2 factory.
                        return new ForgeJarInstallerProvider(rootInstallTask, modLoader, instance);
                    case Domain.Minecraft.ModLoader.ModLoaderInstallMethod.Forge_v3:
                        return _forgeInstallerProviderV2Factory(rootInstallTask, modLoader, instance);
                    case Domain.Minecraft.ModLoader.ModLoaderInstallMethod.Fabric:
                    // Fabric and LegacyFabric share one provider type.
                    case Domain.Minecraft.ModLoader.ModLoaderInstallMethod.LegacyFabric:
                        return new FabricInstallerProvider(rootInstallTask, modLoader, instance);
                    case Domain.Minecraft.ModLoader.ModLoaderInstallMethod.NeoForge:
                        return _neoForgeInstallerProviderFactory(rootInstallTask, modLoader, instance);
                    default:
                        throw new Exception("IModloaderInstallerProvider does not exist");
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Cannot load IModloaderInstallerProvider");
                return null;
            }
        }

        /// <inheritdoc />
        public override Task<DateTime?> GetLastUpdatedAsync()
        {
            // Return minimum if no modloaders are initialized
            if (_collection is null || _collection.Count <= 0)
            {
                // An empty or not yet created collection reports the earliest possible date
                // instead of null.
                return Task.FromResult<DateTime?>(DateTime.MinValue.ToUniversalTime());
            }

            // Sort the modloaders by date and return the top one
            var mostRecent = _collection.Values.OrderByDescending(g => g.DateModified).FirstOrDefault();
            // mostRecent cannot be null here because the collection has at least one entry.
            return Task.FromResult<DateTime?>(mostRecent.DateModified);
        }

        /// <inheritdoc />
        public override string GetFriendlyName()
        {
            return "Minecraft Modloaders";
        }

        /// <inheritdoc />
        protected override async Task<DateTime?> GetServiceTimestampAsync()
        {
            try
            {
                // A failed service call is logged and yields null instead of propagating.
                return await _addonServiceClient.GetModloadersDatabaseTimestampAsync();
            }
            catch (Exception e)
            {
                _logger.Error(e, "Failed getting modloaders database timestamp from server");
                return null;
            }
        }

        private Domain.Minecraft.ModLoader.MinecraftModLoaderVersion OverrideModLoader(Domain.Minecraft.ModLoader.MinecraftModLoaderVersion modLoader)
        {
            // Loaders without version JSON are returned untouched and skip the settings read.
            if (modLoader.VersionJson == null)
            {
                return modLoader;
            }

            var newModLoader = modLoader;
            // The JSON is parsed and written back with ToJson even when no setting changes it, so
            // its formatting can differ from the service's text.
            var versionJson = JsonConvert.DeserializeObject<MinecraftVersionJson>(newModLoader.VersionJson);
            // Settings come from the global settings manager instance at install time, not from
            // this object.
            var mcSetting = ElectronSettingsManager.Instance.GetSetting(s => s.MinecraftSettings, null, false);
            OverrideCreateDebugLog(versionJson, mcSetting);

            newModLoader.VersionJson = versionJson.ToJson();
            return newModLoader;
        }

        private static void OverrideCreateDebugLog(MinecraftVersionJson versionJson, DesktopService.Features.Mods.Settings.Minecraft.MinecraftSettings mcSetting)
        {
            // An unset CreateDebugLog counts as disabled.
            if (!mcSetting.CreateDebugLog.GetValueOrDefault(false))
                return;
            // When debug logging is on, any logging section from the service is replaced with a
            // new, default VersionLogging.
            versionJson.Logging = new MinecraftVersionJson.VersionLogging();
        }

        /// <inheritdoc />
        protected override bool ProcessRemoteItems(IEnumerable<MinecraftModLoaderIndex> items)
        {
            // Entries are keyed by Name, so a later item with the same name replaces an earlier
            // one; cached names missing from the remote list are not removed.
            foreach (var item in items)
                _collection.AddOrUpdate(item.Name, item, (s, index) => item);
            return true;
        }

        /// <inheritdoc />
        protected override async Task<IEnumerable<MinecraftModLoaderIndex>> GetRemoteItemsAsync()
        {
            var modloaders = await _addonServiceClient.GetModloadersAsync();

            // A null or empty response is treated as a failed fetch and throws, instead of
            // returning nothing.
            if (modloaders != null && modloaders.Any())
                return modloaders.ToArray();

            // We have nothing which means we can't install mods
            throw new Exception("Failed to fetch modloader database");
        }

        /// <summary>
        /// The interface members are implemented explicitly and forward to the base class.
        /// </summary>
        Task IModLoaderRepository.UpdateCacheAsync(bool force) => base.UpdateCacheAsync(force);

        Task<ConcurrentDictionary<string, MinecraftModLoaderIndex>> IModLoaderRepository.GetCollectionAsync()
        {
            return base.GetCollectionAsync();
        }

        Task<MinecraftModLoaderIndex> IModLoaderRepository.GetByKeyAsync(string key)
        {
            return base.GetByKeyAsync(key);
        }
    }
}
