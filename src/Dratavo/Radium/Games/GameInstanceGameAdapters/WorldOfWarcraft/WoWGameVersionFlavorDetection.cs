/*
 * Works out which World of Warcraft flavor a game instance is, and a display name for it,
 * returning null when the instance's game type is not WoW. The flavor comes from the first source
 * that yields a value: the branch tag on the second line of the flavor info file, then the install
 * folder's own name, then its subfolder names matched against client bundle names, and finally the
 * retail default. The friendly name tries the flavor file, then the folder name, then the
 * instance's stored flavor. All methods are static and keep no state.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Dratavo.Logging;

namespace Dratavo.Radium.Games.GameInstanceGameAdapters.WorldOfWarcraft
{
	class WoWGameVersionFlavorDetection
	{
		/// <summary>
		/// Example: an install at ".../_classic_" with no flavor file skips the first step, matches
		/// kWoWPathsWotlk and returns "wow_wotlk_classic". Because the default always applies, a
		/// WoW instance never gets null here.
		/// </summary>
		public static String GetGameVersionFlavor(IGameInstance gameInstance)
		{
			if (!IsWoW(gameInstance))
			{
				return null;
			}

			var flavor = ExtractFlavorStringFromFlavorFile(gameInstance);

			if(!String.IsNullOrEmpty(flavor))
			{
				return flavor;
			}

			var installPath = new DirectoryInfo(gameInstance.InstallPath);

			flavor = ExtractFlavorStringFromPath(installPath);

			if(!String.IsNullOrEmpty(flavor))
			{
				return flavor;
			}

			flavor = ExtractFlavorStringFromProcess(installPath);

			if (!String.IsNullOrEmpty(flavor))
			{
				return flavor;
			}

			return WoWAddonConstants.kWoWFlavorDefault;
		}

		/// <summary>
		/// Returns null for an unknown flavor. A null argument makes TryGetValue throw, so callers
		/// must pass a non-null string.
		/// </summary>
		public static Int32? FlavorStringToGameVersionTypeId(String flavor)
		{
			if(WoWAddonConstants.kWowFlavorStringToGameVersionTypeId.TryGetValue(flavor, out var gameVersionTypeId))
			{
				return gameVersionTypeId;
			}

			return null;
		}

		/// <summary>
		/// The order differs from flavor detection: the raw branch tag is looked up directly. For
		/// example, "wowt" gives "Retail PTR", although GetGameVersionFlavor maps the same tag to
		/// plain retail.
		/// </summary>
		public static String GetGameVersionFlavorFriendlyName(IGameInstance gameInstance)
		{
			if (!IsWoW(gameInstance))
			{
				return null;
			}

			var flavorFriendlyName = GetFriendlyNameByFlavorBranchName(gameInstance);

			if (!String.IsNullOrEmpty(flavorFriendlyName))
			{
				return flavorFriendlyName;
			}

			string flavorPathPart = GetFlavorPathPart(gameInstance.InstallPath);

			flavorFriendlyName = GetFriendlyNameByPathPart(flavorPathPart);

			if (!String.IsNullOrEmpty(flavorFriendlyName))
			{
				return flavorFriendlyName;
			}

			// This last step always returns a string, falling back to "World of Warcraft".
			return GetFriendlyNameByVersionFlavor(gameInstance.GameVersionFlavor);
		}

		public static Boolean IsWoW(IGameInstance gameInstance) => gameInstance.GameTypeID == WoWAddonConstants.kWoWGameID;

		private static String ExtractFlavorStringFromFlavorFile(IGameInstance gameInstance)
		{
			var flavorFromFile = ReadFlavorBranchFromFile(gameInstance.InstallPath);

			return ExtractFlavorFromConstantsMappings(flavorFromFile);
		}

		private static String ExtractFlavorStringFromPath(DirectoryInfo installPath)
		{
			// A missing folder yields null here, and the bundle scan that follows does the same.
			if(!installPath.Exists)
			{
				return null;
			}

			// Lowercased to match the constant tables. Retail folder names are not tested here, so
			// a "_retail_" folder falls through to the bundle scan and then the default.
			var pathName = installPath.Name.ToLower();

			if (WoWAddonConstants.kWoWPathsWotlk.Contains(pathName))
			{
				return WoWAddonConstants.kWoWFlavorClassic;
			}

			if (WoWAddonConstants.kWoWPathsClassic.Contains(pathName))
			{
				return WoWAddonConstants.kWoWFlavorClassicEra;
			}

			if (WoWAddonConstants.kWoWPathsBeta.Contains(pathName))
			{
				return WoWAddonConstants.kWoWFlavorClassicBeta;
			}

			return null;
		}

		private static FileInfo GetFileInfo(String installPath)
		{
			var path = Path.Combine(installPath, WoWAddonConstants.kWoWFlavorInfoFile);

			return new FileInfo(path);
		}

		private static String ReadFlavorBranchFromFile(String gamePath)
		{
			var fileInfo = GetFileInfo(gamePath);

			if (!fileInfo.Exists)
			{
				return null;
			}

			var flavor = ReadFlavorFromFile(fileInfo);

			// An empty second line is folded into null, so callers only need to check for null.
			if(String.IsNullOrEmpty(flavor))
			{
				return null;
			}

			return flavor;
		}

		private static String ReadFlavorFromFile(FileInfo fileInfo)
		{
			try
			{
				// If the file has fewer than two lines, First throws InvalidOperationException;
				// that and any I/O error are logged and turned into null. The line is not trimmed,
				// so stray spaces stop it matching any tag later.
				return File.ReadLines(                  // read
						fileInfo.FullName		// from the flavor info file
					)
					.Skip(1)                            // the second line
					.Take(1)                            // containing the flavor tag
					.First()                            // and return the first result
					.ToLower();                         // in lowercase
			}
			catch (Exception ex)
			{
				Logger.Warn(ex, "Could not determine game version flavor tag from flavor file");

				return null;
			}
		}

		/// <summary>
		/// A null tag matches no array, since array Contains accepts null, so a missing file simply
		/// yields null.
		/// </summary>
		private static String ExtractFlavorFromConstantsMappings(String flavorFromFile)
		{
			foreach (KeyValuePair<String[], String> kvp in WoWAddonConstants.kWoWFlavorFileMappings)
			{
				if (IsFlavorFromFile(kvp.Key, flavorFromFile))
				{
					return kvp.Value;
				}
			}

			return null;
		}

		private static Boolean IsFlavorFromFile(String[] mapping, String flavor)
		{
			return mapping.Contains(flavor);
		}

		/// <summary>
		/// Scans only the immediate subfolders, because client bundles appear as directories. The
		/// first subfolder that matches, in enumeration order, decides the flavor.
		/// </summary>
		private static String ExtractFlavorStringFromProcess(DirectoryInfo installPath)
		{
			if (!installPath.Exists)
			{
				return null;
			}

			var directories = installPath.GetDirectories();

			foreach (var directory in directories)
			{
				foreach (KeyValuePair<String[], String> kvp in WoWAddonConstants.kWoWProcessesToFlavorsMappings)
				{
					var processFiles = kvp.Key;

					var directoryName = directory.Name.ToLower();

					if (processFiles.Contains(directoryName))
					{
						return kvp.Value;
					}
				}
			}

			return null;
		}

		/// <summary>
		/// Returns the last folder name of the install path after passing it through
		/// StripTrailingSlash.
		/// </summary>
		private static String GetFlavorPathPart(String installPath)
		{
			DirectoryInfo gameDirectoryInfo = new DirectoryInfo(Common.IO.Utility.StripTrailingSlash(installPath));

			return gameDirectoryInfo.Name;
		}

		private static String GetFriendlyNameByFlavorBranchName(IGameInstance gameInstance)
		{
			var flavorBranch = ReadFlavorBranchFromFile(gameInstance.InstallPath);

			if (flavorBranch == null)
			{
				return null;
			}

			if (WoWAddonConstants.kWoWFlavorBranchToFlavorFriendlyNameMapping.TryGetValue(flavorBranch, out var result))
			{
				return result;
			}

			return null;
		}

		private static String GetFriendlyNameByPathPart(String flavorPathPart)
		{
			// Built fresh on each call. Unlike the shared map, it covers "_retail_", "_beta_",
			// "_ptr_", "_ptr2_" and "_xptr_". Both "_ptr_" and "_ptr2_" give "Retail PTR", so
			// "_PTR2_" lowercases and resolves to that name.
			Dictionary<String, String> WoWPathsDictionary = new Dictionary<String, String>();
			WoWPathsDictionary.Add(WoWAddonConstants.kPathRetail, WoWAddonConstants.kFlavorFriendlyNameRetail);
			WoWPathsDictionary.Add(WoWAddonConstants.kPathBeta, WoWAddonConstants.kFlavorFriendlyNameBeta);
			WoWPathsDictionary.Add(WoWAddonConstants.kPathRetailPTR, WoWAddonConstants.kFlavorFriendlyNameRetailPtr);
			WoWPathsDictionary.Add(WoWAddonConstants.kPathRetailPTR2, WoWAddonConstants.kFlavorFriendlyNameRetailPtr);
			WoWPathsDictionary.Add(WoWAddonConstants.kPathRetailPTRX, WoWAddonConstants.kFlavorFriendlyNameRetailPtrX);
			WoWPathsDictionary.Add(WoWAddonConstants.kPathClassic, WoWAddonConstants.kFlavorFriendlyNameClassic);
			WoWPathsDictionary.Add(WoWAddonConstants.kPathClassicBeta, WoWAddonConstants.kFlavorFriendlyNameClassicBeta);
			WoWPathsDictionary.Add(WoWAddonConstants.kPathClassicPTR, WoWAddonConstants.kFlavorFriendlyNameClassicEraPTR);
			WoWPathsDictionary.Add(WoWAddonConstants.kPathWotlk, WoWAddonConstants.kFlavorFriendlyNameWotlkClassic);
			WoWPathsDictionary.Add(WoWAddonConstants.kPathWotlkBeta, WoWAddonConstants.kFlavorFriendlyNameWotlkClassicBeta);
			WoWPathsDictionary.Add(WoWAddonConstants.kPathWotlkPTR, WoWAddonConstants.kFlavorFriendlyNameWotlkClassicPtr);

			flavorPathPart = flavorPathPart.ToLower();

			if (WoWPathsDictionary.TryGetValue(flavorPathPart, out String value))
			{
				return value;
			}

			return null;
		}

		/// <summary>
		/// Only three flavors have names here. The classic beta flavor and any unknown or null
		/// value get the default, so "wow_classic_beta" yields "World of Warcraft".
		/// </summary>
		private static string GetFriendlyNameByVersionFlavor(string flavor)
		{
			if(flavor == WoWAddonConstants.kWoWFlavorRetail)
			{
				return WoWAddonConstants.kFlavorFriendlyNameRetail;
			}
			else if(flavor == WoWAddonConstants.kWoWFlavorClassicEra)
			{
				return WoWAddonConstants.kFlavorFriendlyNameClassic;
			}
			else if(flavor == WoWAddonConstants.kWoWFlavorClassic)
			{
				return WoWAddonConstants.kFlavorFriendlyNameWotlkClassic;
			}

			return WoWAddonConstants.kFlavorFriendlyNameDefault;
		}
	}
}
