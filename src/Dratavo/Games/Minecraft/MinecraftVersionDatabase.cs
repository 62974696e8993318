/*
 * Caches Minecraft game versions from the addon service, keyed by version string, on top of
 * BaseAddonServiceDatabase. The addon client supplies the service timestamp and the remote list,
 * and remote items are merged into _collection. The newest DateModified in the cache is reported
 * as its last-updated time, and repository callers reach the base refresh and lookup through
 * explicit interface members.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Dratavo.Domain.Minecraft.Version;
using Dratavo.Logging;
using Dratavo.Server.Communication;
using Dratavo.Radium.Addons;
using Dratavo.Radium.Minecraft;

namespace Dratavo.Games.Minecraft
{
	public class MinecraftVersionDatabase : BaseAddonServiceDatabase<string, MinecraftGameVersion, MinecraftGameVersion>, IMinecraftVersionRepository
	{
		private readonly ILogger _logger;
		private readonly IAddonServiceClient _addonServiceClient;

		public MinecraftVersionDatabase(
			ILogger logger,
			IAddonServiceClient addonServiceClient) : base(null)
		{
			_logger = logger;
			_addonServiceClient = addonServiceClient;
		}

		public override string GetFriendlyName()
		{
			return "Minecraft Versions";
		}

		public override Task<DateTime?> GetLastUpdatedAsync()
		{
			// An unset or empty cache reports DateTime.MinValue converted to UTC instead of null;
			// otherwise the newest DateModified among cached versions is returned.
			if (_collection == null || _collection.Count <= 0)
				return Task.FromResult<DateTime?>(DateTime.MinValue.ToUniversalTime());

			//Returns the timestamp of the last updated version
			return Task.FromResult<DateTime?>(_collection.Values.OrderByDescending(g => g.DateModified).FirstOrDefault().DateModified);
		}

		#region IAddonServiceDatabase implementation

		/// <summary>
		/// Errors are logged and reported as null instead of thrown.
		/// </summary>
		protected override async Task<DateTime?> GetServiceTimestampAsync()
		{
			try
			{
				return await _addonServiceClient.GetMinecraftVersionsDatabaseTimestampAsync();
			}
			catch (Exception ex)
			{
				_logger.Error(ex, "Failed getting Minecraft Versions database timestamp from server");
				return null;
			}
		}

		protected override async Task<IEnumerable<MinecraftGameVersion>> GetRemoteItemsAsync()
		{
			var versions = await _addonServiceClient.GetMinecraftVersionsAsync();

			// A null or empty response throws, so an empty list never reaches ProcessRemoteItems;
			// ToArray materializes the sequence once.
			if (versions != null && versions.Any())
				return versions.ToArray();
			
			throw new Exception("Failed to fetch Minecraft versions");
		}

		protected override bool ProcessRemoteItems(IEnumerable<MinecraftGameVersion> items)
		{
			foreach (MinecraftGameVersion minecraftGameVersion in items)
			{
				// Upsert by VersionString: a later item with the same key replaces an earlier one,
				// and cached versions missing from the remote list are kept.
				_collection.AddOrUpdate(minecraftGameVersion.VersionString, minecraftGameVersion, (s, cachedVersion) => minecraftGameVersion);
			}

			// Reports success for every input, including an empty sequence.
			return true;
		}

		/// <summary>
		/// Both explicit interface members forward straight to the base implementations.
		/// </summary>
		Task IMinecraftVersionRepository.UpdateCacheAsync(bool force)
		{
			return base.UpdateCacheAsync(force);
		}

		Task<MinecraftGameVersion> IMinecraftVersionRepository.GetByKeyAsync(string key)
		{
			return base.GetByKeyAsync(key);
		}

		#endregion
	}
}
