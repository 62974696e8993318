/*
 * Converts Minecraft domain objects from the core libraries into the desktop info models the
 * adapter exposes, and converts an edited export tree back into selection items. Most single-item
 * converters return null for null input, and the plural ones map each element through them, drop
 * nulls, and return null for a null sequence. The game-instance converter also queries the addon
 * database singleton to choose an avatar. The settings converter checks its argument only for null
 * and reads every value from the Laguna configuration.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dratavo.Logging;
using Dratavo.Minecraft.Models;
using Dratavo.Radium.Desktop.Utility;
using Dratavo.Radium.Minecraft.Desktop.Models;
using Dratavo.Radium.Minecraft.Models;

namespace Dratavo.Radium.Minecraft.Desktop.Utility
{
	public static class Extensions
	{
		/// <summary>
		/// Parses a modloader name as a Version after stripping "OptiFine ", so "OptiFine 1.2.3"
		/// gives 1.2.3. A null name gives null, and a name that does not parse is logged and gives
		/// null.
		/// </summary>
		public static Version ToVersion(this MinecraftModLoaderIndex x)
		{
			try
			{
				if (x.Name == null)
					return null;

				return new Version(x.Name.Replace(@"OptiFine ", ""));
			}
			catch (Exception ex)
			{
				Logger.Error(ex, "Failed to parse modloader version '" + x.Name, null);
				return null;
			}
		}

		public static MinecraftVersionInfo ToMinecraftVersionInfo(this MinecraftGameVersion version)
		{
			if (version == null)
				return null;

			return new MinecraftVersionInfo(version.GameVersionID, version.VersionString);
		}

		public static MinecraftVersionInfo[] ToMinecraftVersionInfos(this IEnumerable<MinecraftGameVersion> versions)
		{
			if (versions == null)
				return null;

			// Null elements in the source map to null and are filtered out, so the array can be
			// shorter than the input.
			return versions.Select(ToMinecraftVersionInfo).Where(o => o != null).ToArray();
		}

		public static ModloaderVersionInfo ToModloaderVersionInfo(this MinecraftModLoaderIndex modloader)
		{
			if (modloader == null)
				return null;

			return new ModloaderVersionInfo(modloader.Name, modloader.Latest, modloader.Recommended, modloader.GameVersion);
		}

		public static ModloaderVersionInfo ToModloaderVersionInfo(this MinecraftModLoaderVersion modloader)
		{
			if (modloader == null)
				return null;

			// Same shape as the index overload, except this type exposes its game version as
			// MinecraftVersion instead of GameVersion.
			return new ModloaderVersionInfo(modloader.Name, modloader.Latest, modloader.Recommended, modloader.MinecraftVersion);
		}

		public static ModloaderVersionInfo[] ToModloaderVersionInfos(this IEnumerable<MinecraftModLoaderIndex> modloaders)
		{
			if (modloaders == null)
				return null;

			return modloaders.Select(ToModloaderVersionInfo).Where(o => o != null).ToArray();
		}

		public static MinecraftGameInstanceInfo ToMinecraftGameInstanceInfo(this MinecraftGameInstance instance)
		{
			if (instance == null)
				return null;

			var installToken = instance.InstallToken.ToInstallTokenInfo();
			var addon = MinecraftAddonDatabase.Instance.GetAddOnById(instance.ModpackProjectID, false);
			var addonInfo = addon.ToAddonInfo();
			// Uses the modpack addon's thumbnail when the lookup converts to a non-null AddonInfo;
			// otherwise it falls back to the game's avatar URL.
			var avatarUrl = (addonInfo != null ? addonInfo.Image.ThumbnailUrl : instance.Game.ToGameInfo().AvatarUrl);

			return new MinecraftGameInstanceInfo(
				instance,
				avatarUrl,
				(instance.BaseModLoader != null ? instance.BaseModLoader.ToModloaderVersionInfo() : null),
				instance.IsMemoryOverride,
				instance.AllocatedMemory,
				instance.IsUnlocked,
				instance.LastPlayed,
				instance.Author,
				instance.UpdateAvailable,
				instance.ModpackProjectID,
				instance.ModpackFileID,
				(instance.Manifest != null ? instance.Manifest.Version : String.Empty),
				instance.InstallDate,
				instance.ModpackProjectID <= 0,
				installToken
				);
		}

		public static MinecraftGameInstanceInfo[] ToMinecraftGameInstanceInfos(this IEnumerable<MinecraftGameInstance> instances)
		{
			if (instances == null)
				return null;

			return instances.Select(ToMinecraftGameInstanceInfo).Where(o => o != null).ToArray();
		}

		public static MinecraftFeaturedContentInfo ToMinecraftFeaturedContentInfo(this MinecraftFeature feature)
		{
			if (feature == null)
				return null;

			// Each key/value pair becomes a display item through ToDisplayIndexItem.
			var displayIndexItems = feature.DisplayIndexItems.Select(ToDisplayIndexItem).ToArray();

			return new MinecraftFeaturedContentInfo(
				feature.NewsItems.ToArray(),
				displayIndexItems,
				feature.LinkItems.ToArray(),
				feature.ImageUrl,
				feature.FeatureIconUrl
				);
		}

		/// <summary>
		/// The pair's key becomes ID and its value DisplayIndex, so (42, 3) gives ID 42 shown at
		/// index 3.
		/// </summary>
		public static Radium.Desktop.Models.Addons.FeaturedDisplayIndexItem ToDisplayIndexItem(this KeyValuePair<int, int> item)
		{
			return new Radium.Desktop.Models.Addons.FeaturedDisplayIndexItem
			{
				DisplayIndex = item.Value,
				ID = item.Key
			};
		}

		public static MinecraftSettingsInfo ToMinecraftSettingsInfo(this DratavoMinecraftSettings settings)
		{
			if (settings == null)
				return null;

			return new MinecraftSettingsInfo(
				Radium.Desktop.Laguna.Config((c => c.Settings.Minecraft.MinecraftRoot)),
				Radium.Desktop.Laguna.Config((c => c.Settings.Minecraft.MaxMemoryAllocation)),
				Radium.Desktop.Laguna.Config((c => c.Settings.Minecraft.UseDesktopResolution)),
				Radium.Desktop.Laguna.Config((c => c.Settings.Minecraft.ResolutionWidth)),
				Radium.Desktop.Laguna.Config((c => c.Settings.Minecraft.ResolutionHeight)),
				Radium.Desktop.Laguna.Config((c => c.Settings.Minecraft.PreferredReleaseFile)),
				Radium.Desktop.Laguna.Config((c => c.Settings.Minecraft.ProfileBackups)),
				Radium.Desktop.Laguna.Config((c => c.Settings.Minecraft.AdditionalJavaArguments))
				);
		}

		public static MinecraftExportItemInfo ToMinecraftExportItemInfo(this MinecraftExportSelectionItem item)
		{
			if (item == null)
				return null;

			return new MinecraftExportItemInfo(
				item.Name,
				item.Path,
				item.IsSelected,
				item.IsDisabled,
				item.IsValid,
				item.Children.ToMinecraftExportItemInfos()
				);
		}

		public static MinecraftExportItemInfo[] ToMinecraftExportItemInfos(this IEnumerable<MinecraftExportSelectionItem> items)
		{
			return items.Select(ToMinecraftExportItemInfo).Where(o => o != null).ToArray();
		}

		/// <summary>
		/// Inverse of ToMinecraftExportItemInfo, used to turn a tree the caller edited back into
		/// selection items; it recurses over Children but skips the null checks and null filtering
		/// of the forward direction.
		/// </summary>
		public static MinecraftExportSelectionItem ToMinecraftExportSelectionItem(this MinecraftExportItemInfo root)
		{
			return new MinecraftExportSelectionItem(root.Name, root.Path)
			       	{
			       		IsSelected = root.IsSelected,
			       		IsDisabled = root.IsDisabled,
						IsValid = root.IsValid,
			       		Children = root.Children.Select(ToMinecraftExportSelectionItem).ToList()
			       	};
		}

		public static UnknownModResultInfo ToUnknownModResultInfo(this UnknownModResult item)
		{
			if (item == null)
				return null;

			return new UnknownModResultInfo(
				item.FriendlyName,
				item.Name,
				(item.ScanResult != null && item.ScanResult.Foldername != null ? item.ScanResult.Foldername : item.Name),
				item.InstallPath,
				item.IsEnabled
				);
		}

		public static UnknownModResultInfo[] ToUnknownModResultInfos(this IEnumerable<UnknownModResult> items)
		{
			if (items == null)
				return null;

			return items.Select(ToUnknownModResultInfo).Where(o => o != null).ToArray();
		}
	}
}
