/*
 * Works out an instance's flavor and display name from its install folder. The flavor comes from
 * the branch tag on the second line of ".flavor.info", then from the folder's own name, then from
 * the executables inside it, and is Retail when none of these match. The display name tries the
 * same branch tag and folder name through the environment repository. It then uses the flavor
 * table entry for the instance's version type id, and finally "World of Warcraft". Both return
 * null for instances of other games.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Dratavo.Domain.Games.Instance;
using Dratavo.Games.Wow.Versions;
using Dratavo.Radium;
using Dratavo.Logging;
using Dratavo.Common.IO;


namespace Dratavo.Games.Wow
{
	internal class WoWGameVersionFlavorDetection : IGameVersionFlavorDetector
	{
		private readonly IClientEnviromentsRepository _clientEnviromentsRepository;

		private readonly string kWoWFlavorInfoFile = ".flavor.info";

		private readonly string kFlavorFriendlyNameDefault = "World of Warcraft";

		public WoWGameVersionFlavorDetection(IClientEnviromentsRepository clientEnviromentsRepository)
		{
			_clientEnviromentsRepository = clientEnviromentsRepository;
		}

		public FlavorType? GetGameVersionFlavor(IGameInstance gameInstance)
		{
			if (!IsWoW(gameInstance))
			{
				return null;
			}
			// Each step returns null when it finds nothing, so the first non-null result wins.
			FlavorType? flavorType = ExtractFlavorStringFromFlavorFile(gameInstance);
			if (flavorType.HasValue)
			{
				return flavorType;
			}
			DirectoryInfo installPath = new DirectoryInfo(((IDomainGameInstance)gameInstance).InstallPath);
			flavorType = ExtractFlavorTypeFromPath(installPath);
			if (flavorType.HasValue)
			{
				return flavorType;
			}
			flavorType = ExtractFlavorStringFromProcess(installPath);
			if (flavorType.HasValue)
			{
				return flavorType;
			}
			// Also reached when the folder does not exist, since both folder-based steps then
			// return null.
			return FlavorType.Retail;
		}

		public int? FlavorTypeToGameVersionTypeId(FlavorType flavor)
		{
			// Unknown has no table entry, so it maps to null.
			GameFlavor gameFlavor = GameFlavors.GetByFlavorType(flavor);
			if (gameFlavor != null)
			{
				return gameFlavor.GameVersionTypeId;
			}
			return null;
		}

		public string GetGameVersionFlavorFriendlyName(IGameInstance gameInstance)
		{
			if (!IsWoW(gameInstance))
			{
				return null;
			}
			string friendlyName = GetFriendlyNameByFlavorBranchName(gameInstance);
			if (!string.IsNullOrEmpty(friendlyName))
			{
				return friendlyName;
			}
			// The trailing separator is stripped before the last folder name is taken. Unlike the
			// flavor path step, this does not require the folder to exist.
			string flavorPathPart = GetFlavorPathPart(((IDomainGameInstance)gameInstance).InstallPath);
			friendlyName = GetFriendlyNameByPathPart(flavorPathPart);
			if (!string.IsNullOrEmpty(friendlyName))
			{
				return friendlyName;
			}
			// Uses the type id already on the instance, so it reflects the detected flavor only
			// after the adapter has set it.
			return GetFriendlyNameByVersionFlavor(gameInstance.GameVersionTypeId);
		}

		public bool IsWoW(IGameInstance gameInstance)
		{
			return gameInstance.GameTypeID == Constants.kWoWGameID;
		}

		private FlavorType? ExtractFlavorStringFromFlavorFile(IGameInstance gameInstance)
		{
			string flavorFromFile = ReadFlavorBranchFromFile(((IDomainGameInstance)gameInstance).InstallPath);
			return ExtractFlavorByBranch(flavorFromFile);
		}

		private FlavorType? ExtractFlavorTypeFromPath(DirectoryInfo installPath)
		{
			if (!installPath.Exists)
			{
				return null;
			}
			// Only the last folder name is compared, lower-cased so it can match lower-case
			// repository keys.
			string path = installPath.Name.ToLower();
			ClientEnvironment clientEnvironment = _clientEnviromentsRepository.GetByPath(path);
			if (clientEnvironment != null)
			{
				return clientEnvironment.Flavor.FlavorType;
			}
			return null;
		}

		private FileInfo GetFileInfo(string installPath)
		{
			string path = Path.Combine(installPath, kWoWFlavorInfoFile);
			return new FileInfo(path);
		}

		private string ReadFlavorBranchFromFile(string gamePath)
		{
			FileInfo fileInfo = GetFileInfo(gamePath);
			if (!fileInfo.Exists)
			{
				return null;
			}
			string flavorBranch = ReadFlavorFromFile(fileInfo);
			// An empty second line counts as no flavor file.
			if (string.IsNullOrEmpty(flavorBranch))
			{
				return null;
			}
			return flavorBranch;
		}

		private string ReadFlavorFromFile(FileInfo fileInfo)
		{
			try
			{
				// Reads the line at index 1. A file with fewer than two lines makes First throw,
				// which is logged and gives null.
				return File.ReadLines(fileInfo.FullName).Skip(1).Take(1).First()
					.ToLower();
			}
			catch (System.Exception exception)
			{
				Logger.Warn(exception, "Could not determine game version flavor tag from flavor file");
				return null;
			}
		}

		private FlavorType? ExtractFlavorByBranch(string flavorFromFile)
		{
			if (string.IsNullOrEmpty(flavorFromFile))
			{
				return null;
			}
			ClientEnvironment clientEnvironment = _clientEnviromentsRepository.GetByBranch(flavorFromFile);
			if (clientEnvironment != null)
			{
				return clientEnvironment.Flavor.FlavorType;
			}
			return null;
		}

		/// <summary>
		/// The first file in enumeration order whose name matches wins; a folder that does not
		/// exist gives null.
		/// </summary>
		private static FlavorType? ExtractFlavorStringFromProcess(DirectoryInfo installPath)
		{
			if (!installPath.Exists)
			{
				return null;
			}
			// Example: a folder containing WowClassic.exe matches "wowclassic.exe" after
			// lower-casing and gives ClassicEra.
			foreach (FileInfo file in installPath.EnumerateFiles())
			{
				foreach (KeyValuePair<string[], FlavorType> mapping in FlavorByFile.kWoWProcessesToFlavorsMappings)
				{
					string[] key = mapping.Key;
					string name = file.Name.ToLower();
					if (key.Contains(name))
					{
						return mapping.Value;
					}
				}
			}
			return null;
		}

		private string GetFlavorPathPart(string installPath)
		{
			string path = Utility.StripTrailingSlash(installPath);
			DirectoryInfo directoryInfo = new DirectoryInfo(path);
			return directoryInfo.Name;
		}

		private string GetFriendlyNameByFlavorBranchName(IGameInstance gameInstance)
		{
			// Null here also covers a missing file and an empty or unreadable second line.
			string gameVersionFlavor = ReadFlavorBranchFromFile(((IDomainGameInstance)gameInstance).InstallPath);
			if (gameVersionFlavor != null)
			{
				ClientEnvironment clientEnvironment = _clientEnviromentsRepository.GetByBranch(gameVersionFlavor);
				if (clientEnvironment != null)
				{
					return clientEnvironment.FriendlyName;
				}
			}
			return null;
		}

		private string GetFriendlyNameByPathPart(string flavorPathPart)
		{
			// Lower-cased to match the repository keys, as in the flavor lookup by path.
			flavorPathPart = flavorPathPart.ToLower();
			ClientEnvironment clientEnvironment = _clientEnviromentsRepository.GetByPath(flavorPathPart);
			if (clientEnvironment != null)
			{
				return clientEnvironment.FriendlyName;
			}
			return null;
		}

		/// <summary>
		/// Example: 517 gives "Retail", while null or an id not in the table, such as 12345, gives
		/// the default name.
		/// </summary>
		private string GetFriendlyNameByVersionFlavor(int? gameVersionTypeId)
		{
			if (!gameVersionTypeId.HasValue)
			{
				return kFlavorFriendlyNameDefault;
			}
			GameFlavor gameFlavor = GameFlavors.GetByGameVersionTypeId(gameVersionTypeId.Value);
			if (gameFlavor != null)
			{
				return gameFlavor.FriendlyName;
			}
			return kFlavorFriendlyNameDefault;
		}
	}
}
