/*
 * Turns the JSON manifest kept in a game's settings config into the option objects that the
 * generic game services consume. FromJson accepts either an already parsed JObject or raw JSON
 * text. TryToOptions rejects manifests that have another version or game id. ToOptions turns the
 * flags on each content type into arrays of category class ids. When a ue4ss section is present,
 * ToUe4ssOptions also requires every content type to state both UE4SS flags, and it parses the
 * layout name into the enum. Missing required properties, unknown layouts and duplicate install
 * ids surface as exceptions, which ManifestGames.Build catches and logs.
 */
using Dratavo.Domain.Games;
using Dratavo.Domain.Settings;
using Dratavo.Games.Modloader.Ue4ss;
using Dratavo.Logging;
using Dratavo.Radium.Games.GameInstanceGameAdapters;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Required = Newtonsoft.Json.Required;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Dratavo.Games.Generic
{
	/// <summary>
	/// One downloadable content type of a generic game: a landezo category and
	/// how (or whether) its files are installed.
	/// </summary>
	internal class GameManifestContentType
	{
		/// <summary>
		/// ToOptions and ToUe4ssOptions key on this id: each true flag below puts the id into the
		/// matching id array.
		/// </summary>
		[JsonProperty("categoryClassId", Required = Required.Always)]
		public int CategoryClassId { get; private set; }

		[JsonProperty("scanned", Required = Required.Always)]
		public bool Scanned { get; private set; }

		[JsonProperty("unzip", Required = Required.Always)]
		public bool Unzip { get; private set; }

		[JsonProperty("keepTargetPath", Required = Required.Always)]
		public bool KeepTargetPath { get; private set; }

		/// <summary>
		/// When set, ToOptions maps this content type's id to this path in dedicatedModdingFolders;
		/// a null path leaves the type out of that map.
		/// </summary>
		[JsonProperty("installPath")]
		public string InstallPath { get; private set; }

		/// <summary>
		/// Optional in JSON, but ToUe4ssOptions throws if this or ModsTxtEntry is null while the
		/// manifest has a ue4ss section.
		/// </summary>
		[JsonProperty("needsUe4ss")]
		public bool? NeedsUe4ss { get; private set; }

		[JsonProperty("modsTxtEntry")]
		public bool? ModsTxtEntry { get; private set; }
	}

	/// <summary>
	/// UE4SS setup for a generic game: the game executable folder and the UE4SS zip
	/// layout, and optionally the release to install.
	/// </summary>
	internal class GameManifestUe4ss
	{
		[JsonProperty("rootPath", Required = Required.Always)]
		public string RootPath { get; private set; }

		[JsonProperty("layout", Required = Required.Always)]
		public string Layout { get; private set; }

		[JsonProperty("downloadUrl")]
		public string DownloadUrl { get; private set; }

		[JsonProperty("fallbackUrl")]
		public string FallbackUrl { get; private set; }

		/// <summary>
		/// Game-specific settings.ini overrides, per section.
		/// </summary>
		[JsonProperty("settingsOverrides")]
		public Dictionary<string, Dictionary<string, string>> SettingsOverrides { get; private set; }
	}

	/// <summary>
	/// A generic game manifest: read from the game's settings config, it supplies
	/// every piece of metadata the fixed framework implementations would
	/// otherwise hard-code per game.
	/// </summary>
	internal class GameManifest
	{
		/// <summary>
		/// Only manifests whose manifestVersion equals this value get past TryToOptions.
		/// </summary>
		internal const int kSupportedVersion = 1;

		[JsonProperty("manifestVersion", Required = Required.Always)]
		public int ManifestVersion { get; private set; }

		[JsonProperty("gameId", Required = Required.Always)]
		public int GameId { get; private set; }

		[JsonProperty("contentFolderName", Required = Required.Always)]
		public string ContentFolderName { get; private set; }

		[JsonProperty("scanPathSuffixes", Required = Required.Always)]
		public List<string> ScanPathSuffixes { get; private set; }

		[JsonProperty("contentTypes", Required = Required.Always)]
		public List<GameManifestContentType> ContentTypes { get; private set; }

		[JsonProperty("ue4ss")]
		public GameManifestUe4ss Ue4ss { get; private set; }

		/// <summary>
		/// Not required, so it may be null; it is passed on to the options unchanged.
		/// </summary>
		[JsonProperty("scannedSectionIds")]
		public List<int> ScannedSectionIds { get; private set; }

		internal static GameManifest FromJson(object json)
		{
			// A JObject is converted directly and any other value is cast to string. A value that
			// is neither throws InvalidCastException, and the JSON text null yields a null
			// manifest.
			var asObject = json as JObject;
			return asObject != null
				? asObject.ToObject<GameManifest>()
				: JsonConvert.DeserializeObject<GameManifest>((string)json);
		}

		/// <summary>
		/// Parses a manifest for a game, warning when its version or game id do not match.
		/// </summary>
		internal static GenericGameOptions TryToOptions(object json, int expectedGameId, ILogger logger)
		{
			var manifest = FromJson(json);
			if (manifest == null)
			{
				return null;
			}

			// The version is checked before the game id, so a manifest wrong in both logs only the
			// version warning.
			if (manifest.ManifestVersion != kSupportedVersion)
			{
				logger.Warn($"{(GameId)expectedGameId}: manifest version {manifest.ManifestVersion} is " +
					$"not supported (expected {kSupportedVersion}).");
				return null;
			}

			if (manifest.GameId != expectedGameId)
			{
				logger.Warn($"{(GameId)expectedGameId}: manifest declares game {manifest.GameId}.");
				return null;
			}

			// Exceptions from FromJson or ToOptions are not caught here and reach the caller.
			return manifest.ToOptions();
		}

		internal GenericGameOptions ToOptions()
		{
			// Treats a null list as empty so that the Select calls and the dictionary below still
			// work.
			var contentTypes = ContentTypes ?? new List<GameManifestContentType>();
			return new GenericGameOptions(
				(GameId)GameId,
				ContentFolderName,
				ScanPathSuffixes,
				unzipCategoryClassIds: Select(contentTypes, t => t.Unzip),
				keepTargetPathCategoryClassIds: Select(contentTypes, t => t.KeepTargetPath),
				scannedCategoryClassIds: Select(contentTypes, t => t.Scanned),
				scannedSectionIds: ScannedSectionIds,
				dedicatedModdingFolders: contentTypes
					.Where(t => t.InstallPath != null)
					.ToDictionary(t => t.CategoryClassId, t => t.InstallPath),
				ue4ss: ToUe4ssOptions(contentTypes));
		}

		private Dratavo.Games.Modloader.Ue4ss.Ue4ssGameOptions ToUe4ssOptions(
			List<GameManifestContentType> contentTypes)
		{
			if (Ue4ss == null)
			{
				return null;
			}

			// The first content type lacking either flag stops the build, so ids are collected
			// only once all types declare both flags.
			var missing = contentTypes.FirstOrDefault(t => t.NeedsUe4ss == null || t.ModsTxtEntry == null);
			if (missing != null)
			{
				throw new ArgumentException(
					$"Content type {missing.CategoryClassId} must declare needsUe4ss and modsTxtEntry " +
					"because the game declares ue4ss.");
			}

			return new Dratavo.Games.Modloader.Ue4ss.Ue4ssGameOptions(
				(GameId)GameId,
				Ue4ss.RootPath,
				ParseLayout(Ue4ss.Layout),
				needsUe4ssCategoryClassIds: Select(contentTypes, t => t.NeedsUe4ss == true),
				modsTxtEntryCategoryClassIds: Select(contentTypes, t => t.ModsTxtEntry == true),
				downloadUrl: Ue4ss.DownloadUrl,
				fallbackUrl: Ue4ss.FallbackUrl,
				settingsOverrides: ToSettingsOverrides(Ue4ss.SettingsOverrides));
		}

		private static IReadOnlyDictionary<string, IReadOnlyDictionary<string, string>> ToSettingsOverrides(
			Dictionary<string, Dictionary<string, string>> settingsOverrides)
		{
			if (settingsOverrides == null)
			{
				return null;
			}

			// Builds a new outer dictionary, while the cast reuses each inner section dictionary
			// as it is. A null overrides object yields null instead.
			return settingsOverrides.ToDictionary(
				section => section.Key,
				section => (IReadOnlyDictionary<string, string>)section.Value);
		}

		private static Ue4ssLayout ParseLayout(string layout)
		{
			// Matching is exact and case-sensitive, so "Default" falls to the default branch and
			// throws.
			switch (layout)
			{
				case "default":
					return Ue4ssLayout.Default;
				case "ue4ssFolder":
					return Ue4ssLayout.Ue4ssFolder;
				case "ue4ssFolderInZip":
					return Ue4ssLayout.Ue4ssFolderInZip;
				default:
					throw new ArgumentException($"'{layout}' is not a known UE4SS layout.");
			}
		}

		private static int[] Select(IEnumerable<GameManifestContentType> contentTypes, Func<GameManifestContentType, bool> predicate)
		{
			// Keeps manifest order and any duplicate ids; an empty input gives an empty array.
			return contentTypes.Where(predicate).Select(t => t.CategoryClassId).ToArray();
		}
	}
}
