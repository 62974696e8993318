/*
 * Lookup tables for recognizing World of Warcraft installs. They give the flavor tags, the game
 * version type ids each flavor maps to, client bundle and folder names, branch tags read from the
 * flavor info file, and display names. WoWGameVersionFlavorDetection reads these tables. The name
 * tables are matched against lowercased input, so their entries are kept lowercase.
 */
using System;
using System.Collections.Generic;

namespace Dratavo.Radium.Games.GameInstanceGameAdapters.WorldOfWarcraft
{
	class WoWAddonConstants
	{
		// WowClient Executable Names
		public static readonly Int32 kWoWGameID = 1;
		public static readonly String kWowBetaExeName = "WowB.exe";
		public static readonly String kWowBeta64BitExeName = "WowB-64.exe";
		public static readonly String kWowPtrExeName = "WowT.exe";
		public static readonly String kWowPtr64BitExeName = "WowT-64.exe";
		/// <summary>
		/// Name of the file that detection reads from the install folder; its second line holds the
		/// branch tag.
		/// </summary>
		public static readonly String kWoWFlavorInfoFile = ".flavor.info";

		public static readonly String kWoWFlavorRetail = "wow_retail";
		public static readonly String kWoWFlavorClassicEra = "wow_classic";
		public static readonly String kWoWFlavorClassic = "wow_wotlk_classic";
		public static readonly String kWoWFlavorClassicBeta = "wow_classic_beta";
		/// <summary>
		/// Returned as the flavor when the flavor file, the folder name and the bundle scan all
		/// fail to match.
		/// </summary>
		public static readonly String kWoWFlavorDefault = kWoWFlavorRetail;

		/// <summary>
		/// These ids are only reached through kWowFlavorStringToGameVersionTypeId below.
		/// </summary>
		public static readonly Int32 kWowFlavorRetailGameVersionType = 517;
		public static readonly Int32 kWowFlavorClassicGameVersionType = 67408;
		public static readonly Int32 kWowFlavorBurningCrusadeGameVersionType = 73246;
		public static readonly Int32 kWowFlavorWrathOfLichKingVersionType = 73713;

		public static readonly String kWoWProcessRetailFile = "world of warcraft.app";
		public static readonly String kWoWProcessRetailPtrFile = "world of warcraft test.app";
		public static readonly String kWoWProcessRetailBetaFile = "world of warcraft beta.app";
		public static readonly String kWoWProcessClassicFile = "world of warcraft classic.app";
		public static readonly String kWoWProcesClassicPtrFile = "world of warcraft classic test.app";
		public static readonly String kWoWProcessClassicBetaFile = "world of warcraft classic beta.app";

		/// <summary>
		/// Detection compares lowercased subfolder names of the install folder against these
		/// arrays. No name appears in more than one array, so at most one flavor matches a given
		/// folder.
		/// </summary>
		public static readonly String[] kWoWProcessesRetail = { kWoWProcessRetailFile, kWoWProcessRetailPtrFile, kWoWProcessRetailBetaFile };
		public static readonly String[] kWoWProcessesClassic = { kWoWProcessClassicFile };
		public static readonly String[] kWoWProcessesWotlk = { kWoWProcesClassicPtrFile };
		public static readonly String[] kWoWProcessesBeta = { kWoWProcessClassicBetaFile };

		/// <summary>
		/// Because the keys are arrays, the default comparer uses reference equality, so lookup by
		/// key is useless. Detection enumerates the pairs and calls Contains on each key instead.
		/// </summary>
		public static readonly Dictionary<String[], String> kWoWProcessesToFlavorsMappings = new Dictionary<String[], String>()
		{
			{ kWoWProcessesRetail, kWoWFlavorRetail },
			{ kWoWProcessesClassic, kWoWFlavorClassicEra },
			{ kWoWProcessesWotlk, kWoWFlavorClassic },
			{ kWoWProcessesBeta, kWoWFlavorClassicBeta }
		};

		/// <summary>
		/// Both the classic flavor and the classic beta flavor map to
		/// kWowFlavorWrathOfLichKingVersionType. For example, "wow_classic_beta" yields that id,
		/// not a separate beta id.
		/// </summary>
		public static readonly Dictionary<String, Int32> kWowFlavorStringToGameVersionTypeId = new Dictionary<String, Int32>()
		{
			{ kWoWFlavorRetail, kWowFlavorRetailGameVersionType },
			{ kWoWFlavorClassicEra, kWowFlavorClassicGameVersionType },
			{ kWoWFlavorClassic, kWowFlavorWrathOfLichKingVersionType },
			{ kWoWFlavorClassicBeta, kWowFlavorWrathOfLichKingVersionType }
		};

		/// <summary>
		/// Install folder names are wrapped in underscores. Detection matches the lowercased last
		/// folder name exactly, not as a substring.
		/// </summary>
		public static readonly String kPathBeta = "_beta_";
		public static readonly String kPathClassic = "_classic_era_";
		public static readonly String kPathClassicBeta = "_classic_era_beta_";
		public static readonly String kPathClassicPTR = "_classic_era_ptr_";
		public static readonly String kPathWotlk = "_classic_";
		public static readonly String kPathWotlkBeta = "_classic_beta_";
		public static readonly String kPathWotlkPTR = "_classic_ptr_";
		public static readonly String kPathRetail = "_retail_";
		public static readonly String kPathRetailPTR = "_ptr_";
		public static readonly String kPathRetailPTR2 = "_ptr2_";
		public static readonly String kPathRetailPTRX = "_xptr_";

		public static readonly String[] kWoWPathsClassic = { kPathClassic, kPathClassicBeta, kPathClassicPTR };
		public static readonly String[] kWoWPathsWotlk = { kPathWotlk };
		/// <summary>
		/// Both the WotLK beta and WotLK PTR folders resolve to the classic beta flavor tag.
		/// </summary>
		public static readonly String[] kWoWPathsBeta = { kPathWotlkBeta, kPathWotlkPTR };

		/// <summary>
		/// Display name used when the stored flavor is not retail, classic era or classic.
		/// </summary>
		public static readonly String kFlavorFriendlyNameDefault = "World of Warcraft";

		public static readonly String kFlavorFriendlyNameRetail = "Retail";
		public static readonly String kFlavorFriendlyNameRetailPtr = "Retail PTR";
		public static readonly String kFlavorFriendlyNameRetailPtrX = "Retail PTR X";
		public static readonly String kFlavorFriendlyNameRetailBeta = "Retail Beta";

		public static readonly String kFlavorFriendlyNameBeta = "Beta";
		public static readonly String kFlavorFriendlyNameClassic = "Classic";
		public static readonly String kFlavorFriendlyNameClassicPtr = "Classic PTR";
		public static readonly String kFlavorFriendlyNameClassicBeta = "Classic Beta";

		public static readonly String kFlavorFriendlyNameWotlkClassic = "WotLK Classic";
		public static readonly String kFlavorFriendlyNameWotlkClassicPtr = "WotLK PTR";
		public static readonly String kFlavorFriendlyNameWotlkClassicBeta = "WotLK Classic Beta";

		public static readonly String kFlavorFriendlyNameClassicEraPTR = "Classic Era PTR";
		/// <summary>
		/// Branch tags read from the flavor file. Each tag is listed under exactly one flavor, so
		/// enumeration order over kWoWFlavorFileMappings cannot change the result.
		/// </summary>
		public static readonly String[] kWoWFlavorMappingRetail =
		{
			"wow",
			"wowt",
			"wow_beta",
			"wowe1",
			"wowe2",
			"wowe3",
			"wowdev",
			"wowdemo",
			"wowv2",
			"wowv3",
			"wowv4",
			"wowxptr",
			"wowlivetest",
		};

		public static readonly String[] kWoWFlavorMappingClassicEra =
		{
			"wowv",
			"wowdev2",
			"wow_classic_era",
			"wow_classic_era_beta",
			"wow_classic_era_ptr",
		};

		public static readonly String[] kWoWFlavorMappingClassic =
		{
			"wow_classic",
			"wowz",
			"wow_classic_beta",
			"wow_classic_ptr",
		};

		/// <summary>
		/// Keyed by array reference like kWoWProcessesToFlavorsMappings, so detection iterates it
		/// rather than indexing it.
		/// </summary>
		public static readonly Dictionary<String[], String> kWoWFlavorFileMappings = new Dictionary<String[], String>()
		{
			{ kWoWFlavorMappingRetail, kWoWFlavorRetail },
			{ kWoWFlavorMappingClassicEra, kWoWFlavorClassicEra },
			{ kWoWFlavorMappingClassic, kWoWFlavorClassic },
		};

		/// <summary>
		/// Mixes raw branch tags and folder names, but detection uses this map only for branch
		/// tags. A tag that is valid for flavor detection but absent here, such as "wowe1", gets no
		/// friendly name from it, and the caller falls through to the folder name.
		/// </summary>
		public static readonly Dictionary<String, String> kWoWFlavorBranchToFlavorFriendlyNameMapping = new Dictionary<String, String>()
		{
			{ "wow", kFlavorFriendlyNameRetail },
			{ "wowt", kFlavorFriendlyNameRetailPtr },
			{ "wow_beta", kFlavorFriendlyNameRetailBeta },
			{ "wowxptr", kFlavorFriendlyNameRetailPtrX },
			{ "wow_classic_era", kFlavorFriendlyNameClassic },
			{ "wow_classic_era_beta", kFlavorFriendlyNameClassicBeta },
			{ "wow_classic_era_ptr", kFlavorFriendlyNameClassicPtr },
			{ "wow_classic", kFlavorFriendlyNameWotlkClassic },
			{ "wow_classic_beta", kFlavorFriendlyNameWotlkClassicBeta },
			{ "wow_classic_ptr", kFlavorFriendlyNameWotlkClassicPtr },
			{ kPathClassic, kFlavorFriendlyNameClassic },
			{ kPathClassicBeta, kFlavorFriendlyNameClassicBeta },
			{ kPathClassicPTR, kFlavorFriendlyNameClassicEraPTR },
			{ kPathWotlk, kFlavorFriendlyNameWotlkClassic },
			{ kPathWotlkBeta, kFlavorFriendlyNameWotlkClassicBeta },
			{ kPathWotlkPTR, kFlavorFriendlyNameWotlkClassicPtr }
		};
	}
}
