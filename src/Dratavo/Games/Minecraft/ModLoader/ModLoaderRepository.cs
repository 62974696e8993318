/*
 * Keeps a cache of mod loader index entries keyed by name, filled from the addon service, and
 * turns index entries or modpack manifest loader ids into full mod loader versions.
 * GetRemoteItemsAsync fetches the list and ProcessRemoteItems merges it into the shared
 * _collection, which GetLastUpdatedAsync and the lookups then read. GetInstaller first rewrites a
 * version's JSON from the user's Minecraft settings, then picks an installer provider factory by
 * install method.
 */
using Dratavo.Domain.Minecraft.ModLoader;
using Dratavo.Games.Minecraft.Exceptions;
using Dratavo.Games.Minecraft.Installers;
using Dratavo.Radium.Addons;
using Dratavo.Radium.InstallManagement;
using Dratavo.Radium.Minecraft;
using Dratavo.Radium.Utilities;
using Dratavo.Server.Communication;
using Newtonsoft.Json;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Dratavo.Common.Retry.Strategy;
using Dratavo.Games.Minecraft.Models;
using Dratavo.Server.Communication.Exceptions;
using Dratavo.Domain.Settings.Minecraft;
using Dratavo.Games.Minecraft.Events;
using Dratavo.Logging;

namespace Dratavo.Games.Minecraft.ModLoader
{
	public class ModLoaderRepository : BaseAddonServiceDatabase<string, MinecraftModLoaderIndex, MinecraftModLoaderIndex>, IModLoaderRepository
	{
		/// <summary>
		/// Null until SetInstance assigns it; Instance returns whatever was last set.
		/// </summary>
		static ModLoaderRepository _instance;

		private readonly ILogger _logger;
		private readonly IAddonServiceClient _addonServiceClient;
		/// <summary>
		/// One factory per installer family; GetInstaller calls only the one matching the version's
		/// InstallMethod.
		/// </summary>
		private readonly ForgeJarInstallerProvider.Factory _forgeJarInstallerProviderFactory;
		private readonly ForgeInstallerProvider_v1.Factory _forgeInstallerProviderV1Factory;
		private readonly ForgeInstallerProvider_v2.Factory _forgeInstallerProviderV2Factory;
		private readonly NeoForgeInstallerProvider.Factory _neoForgeInstallerProviderFactory;
		private readonly FabricInstallerProvider.Factory _fabricInstallerProviderFactory;

		public static ModLoaderRepository Instance => _instance;

		public ModLoaderRepository(ILogger logger, IAddonServiceClient addonServiceClient, ForgeJarInstallerProvider.Factory forgeJarInstallerProviderFactory, ForgeInstallerProvider_v1.Factory forgeInstallerProviderV1Factory, ForgeInstallerProvider_v2.Factory forgeInstallerProviderV2Factory, NeoForgeInstallerProvider.Factory neoForgeInstallerProviderFactory, FabricInstallerProvider.Factory fabricInstallerProviderFactory)
		{
			_logger = logger;
			_addonServiceClient = addonServiceClient;
			_forgeJarInstallerProviderFactory = forgeJarInstallerProviderFactory;
			_forgeInstallerProviderV1Factory = forgeInstallerProviderV1Factory;
			_forgeInstallerProviderV2Factory = forgeInstallerProviderV2Factory;
			_neoForgeInstallerProviderFactory = neoForgeInstallerProviderFactory;
			_fabricInstallerProviderFactory = fabricInstallerProviderFactory;
		}

		public static void SetInstance(ModLoaderRepository modLoaderDatabase)
		{
			_instance = modLoaderDatabase;
		}

		public async Task<MinecraftModLoaderVersion> ConvertFromManifestModLoaderAsync(MinecraftModpackManifest manifest)
		{
			if (manifest.Minecraft.ModLoaders.Count == 0)
			{
				Logger.Info("Mainifest has no modloader. Defaulting to Vanilla.", manifest);
				// install vanilla Minecraft if no modloader specified
				return null;

			}

			// First throws InvalidOperationException when no loader is flagged primary; a null
			// Primary counts as not primary.
			var loader = manifest.Minecraft.ModLoaders.First(l => l.Primary ?? false);
			var modLoaders = (await this.GetCollectionAsync()).Values;
			var gameVersion = manifest.Minecraft.Version;
			// The normalized id picks the match: forge-latest and forge-recommended take the first
			// cached entry for this game version with the Latest or Recommended flag, and any
			// other id must equal an entry's Name exactly (ordinal, case-sensitive).
			var modloaderIndex = Dratavo.Radium.Minecraft.MinecraftModloaderHelpers.NormalizeLoaderId(loader.ID, gameVersion) switch
			{
				"forge-latest" => modLoaders.FirstOrDefault(p => p.GameVersion.Equals(gameVersion) && p.Latest),
				"forge-recommended" => modLoaders.FirstOrDefault(p => p.GameVersion.Equals(gameVersion) && p.Recommended),
				var id => modLoaders.FirstOrDefault(p => p.Name.Equals(id)),
			};

			// A manifest loader unknown to the cache becomes an import failure, not a null vanilla
			// result.
			if (modloaderIndex == null)
			{
				var error = "Failed to get mod loader, check manifest!";
				Logger.Error(error, manifest);
				throw new InstanceImportException(null, ModpackImportCode.UnsupportedImportModloader, error);
			}

			// The cache holds only index entries, so the full version is fetched from the service
			// by name.
			return await _addonServiceClient.GetModloaderAsync(modloaderIndex.Name);
		}

		public async Task<MinecraftModLoaderVersion> GetModLoaderAsync(MinecraftModLoaderIndex index)
		{
			// A null index means no loader and returns null without contacting the service.
			if (index == null)
			{
				return null;
			}

			// The fetch runs through Retry.DoAsync with a SequentialStrategy, and the predicate
			// singles out OfflineNetworkException for the retry logic.
			return await Retry.DoAsync(async () => await _addonServiceClient.GetModloaderAsync(index.Name), new SequentialStrategy(3, 1), "ModLoaderRepository -> GetModLoaderAsync", ex => ex is OfflineNetworkException);
		}

		public ModloaderInstallerProvider GetInstaller(IInstallTask rootInstallTask, MinecraftModLoaderVersion modLoader, MinecraftGameInstance instance)
		{
			// Runs outside the try, so a failure while rewriting the version JSON propagates
			// instead of yielding null.
			modLoader = OverrideModLoader(modLoader);

			try
			{
				// Fabric and Quilt share the Fabric provider; any unlisted method throws here and
				// lands in the catch.
				return modLoader.InstallMethod switch
				{
					ModLoaderInstallMethod.ForgeInstaller => _forgeInstallerProviderV1Factory(rootInstallTask, modLoader, instance),
					ModLoaderInstallMethod.ForgeJarInstall => _forgeJarInstallerProviderFactory(rootInstallTask, modLoader, instance),
					ModLoaderInstallMethod.ForgeInstaller_v2 => _forgeInstallerProviderV2Factory(rootInstallTask, modLoader, instance),
					ModLoaderInstallMethod.FabricInstaller or ModLoaderInstallMethod.QuiltInstaller => _fabricInstallerProviderFactory(rootInstallTask, modLoader, instance),
					ModLoaderInstallMethod.NeoForgeInstaller => _neoForgeInstallerProviderFactory(rootInstallTask, modLoader, instance),
					_ => throw new Exception("IModloaderInstallerProvider does not exist"),
				};
			}
			catch (Exception ex)
			{
				// An unknown install method and a throwing factory both end here, so callers get
				// null and must check for it.
				Logger.Error(ex, "Cannot load IModloaderInstallerProvider");
				return null;
			}
		}

		public override Task<DateTime?> GetLastUpdatedAsync()
		{
			// we have no collection or don't have any loaders
			if (_collection == null || _collection.Count <= 0)
			{
				// An empty or missing cache reports DateTime.MinValue converted to UTC.
				var dateRestriction = DateTime.MinValue;
				return Task.FromResult<DateTime?>(dateRestriction.ToUniversalTime());
			}

			// Otherwise the newest DateModified among the cached loaders is the cache's
			// last-update time.
			var latestLoader = _collection.Values
				.OrderByDescending(g => g.DateModified)
				.FirstOrDefault();

			return Task.FromResult<DateTime?>(latestLoader.DateModified);
		}

		public override string GetFriendlyName()
		{
			return "Minecraft Modloaders";
		}

		protected override async Task<DateTime?> GetServiceTimestampAsync()
		{
			try
			{
				// Service errors are logged and turned into null rather than rethrown.
				var timestamp = await _addonServiceClient.GetModloadersDatabaseTimestampAsync();

				return timestamp;
			}
			catch (Exception ex)
			{
				_logger.Error(ex, "Failed getting modloaders database timestamp from server");
				return null;
			}
		}

		private MinecraftModLoaderVersion? OverrideModLoader(MinecraftModLoaderVersion? modLoader)
		{
			//nothing to do
			if (modLoader.VersionJson == null)
			{
				return modLoader;
			}

			// The JSON is deserialized, adjusted and serialized back into the same object, so the
			// caller's instance changes too; the round trip happens even when no setting applies.
			var _modLoader = modLoader!;

			var versionJson = JsonConvert.DeserializeObject<MinecraftVersionJson>(_modLoader.VersionJson);
			// With no Minecraft settings mcSetting is null, and OverrideCreateDebugLog then treats
			// CreateDebugLog as not set.
			var mcSetting = ElectronSettingsManager.Instance.GetSetting<MinecraftSettings>(s => s.MinecraftSettings, null);

			// override setting here are put here instead of BaseMinecraftInstallTask so that we don't need to rewrite the
			// version_json file every time we launch the game
			OverrideCreateDebugLog(versionJson, mcSetting);

			_modLoader.VersionJson = versionJson.ToJson();

			return _modLoader;
		}

		private static void OverrideCreateDebugLog(MinecraftVersionJson versionJson, MinecraftSettings mcSetting)
		{
			//default to false if not set
			if (!(mcSetting?.CreateDebugLog ?? false))
			{
				return;
			}

			// With CreateDebugLog on, the logging section is replaced by a freshly constructed
			// default object; otherwise it stays as downloaded.
			versionJson.Logging = new();
		}

		protected override bool ProcessRemoteItems(IEnumerable<MinecraftModLoaderIndex> items)
		{
			foreach (var item in items)
			{
				// Entries are keyed by Name: a repeated name overwrites the earlier one, and names
				// missing from the remote list stay in the cache.
				_collection.AddOrUpdate(item.Name, item, (string s, MinecraftModLoaderIndex index) => item);
			}

			// Always reports success.
			return true;
		}

		protected override async Task<IEnumerable<MinecraftModLoaderIndex>> GetRemoteItemsAsync()
		{
			var items = await _addonServiceClient.GetModloadersAsync();

			// A null or empty list counts as a failed fetch and throws.
			if (items is not null && items.Any())
			{
				return items.ToArray();
			}

			throw new Exception("Failed to fetch modloader database");
		}

	
		/// <summary>
		/// The explicit interface members forward to the base class, so callers through
		/// IModLoaderRepository reach the same cache.
		/// </summary>
		Task IModLoaderRepository.UpdateCacheAsync(bool force)
		{
			return base.UpdateCacheAsync(force);
		}

		Task<ConcurrentDictionary<string, MinecraftModLoaderIndex>> IModLoaderRepository.GetCollectionAsync()
		{
			return base.GetCollectionAsync();
		}

		Task<MinecraftModLoaderIndex?> IModLoaderRepository.GetByKeyAsync(string key)
		{
			return base.GetByKeyAsync(key);
		}
	}
}
