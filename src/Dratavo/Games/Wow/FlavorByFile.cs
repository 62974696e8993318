/*
 * Maps executable names found in a game folder to the flavor they indicate. The detector walks
 * every pair and checks whether an array contains a lower-cased file name. Because the keys are
 * arrays, the dictionary compares them by reference, so it is enumerated rather than indexed.
 */
using System.Collections.Generic;

namespace Dratavo.Games.Wow
{
	internal static class FlavorByFile
	{
		private static readonly string kWoWProcessRetailFile = "wow.exe";

		private static readonly string kWoWProcessRetailPtrFile = "wowt.exe";

		private static readonly string kWoWProcessRetailBetaFile = "wowb.exe";

		private static readonly string kWoWProcessClassicFile = "wowclassic.exe";

		private static readonly string kWoWProcesClassicPtrFile = "wowclassict.exe";

		private static readonly string kWoWProcessClassicBetaFile = "wowclassicb.exe";

		private static readonly string[] kWoWProcessesRetail = new string[3] { kWoWProcessRetailFile, kWoWProcessRetailPtrFile, kWoWProcessRetailBetaFile };

		private static readonly string[] kWoWProcessesClassicEra = new string[1] { kWoWProcessClassicFile };

		private static readonly string[] kWoWProcessesClassic = new string[1] { kWoWProcesClassicPtrFile };

		private static readonly string[] kWoWProcessesBeta = new string[1] { kWoWProcessClassicBetaFile };

		/// <summary>
		/// Two entries yield ClassicCataclysm, so wowclassict.exe and wowclassicb.exe give the same
		/// flavor. Names must stay lower-case to match.
		/// </summary>
		public static readonly Dictionary<string[], FlavorType> kWoWProcessesToFlavorsMappings = new Dictionary<string[], FlavorType>
		{
			{
				kWoWProcessesRetail,
				FlavorType.Retail
			},
			{
				kWoWProcessesClassicEra,
				FlavorType.ClassicEra
			},
			{
				kWoWProcessesClassic,
				FlavorType.ClassicCataclysm
			},
			{
				kWoWProcessesBeta,
				FlavorType.ClassicCataclysm
			}
		};
	}
}
