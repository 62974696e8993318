/*
 * Constant tables that WoWGameVersionFlavorDetection uses to recognize WoW installs and name their
 * flavor. They cover the game type ID, flavor tags, folder names that mark a flavor, per-flavor
 * subfolder names, and display names. Two dictionaries use string arrays as keys. Since arrays
 * compare by reference, the detection code iterates these dictionaries rather than looking entries
 * up by key.
 */
using System.Collections.Generic;

namespace Dratavo.Radium.Games
{
    internal class WoWAddonConstants
    {
        /// <summary>
        /// IsWoW compares an instance's GameTypeID against this value.
        /// </summary>
        public static readonly int kWoWGameID = 1;

        public static readonly string kWowBetaExeName = "WowB.exe";
        public static readonly string kWowBeta64BitExeName = "WowB-64.exe";
        public static readonly string kWowPtrExeName = "WowT.exe";
        public static readonly string kWowPtr64BitExeName = "WowT-64.exe";
        
        //Flavor file
        public static readonly string kWoWFlavorInfoFile = ".flavor.info";
        public static readonly string kWoWFlavorRetail = "wow_retail";
        public static readonly string kWoWFlavorClassic = "wow_classic";
        public static readonly string kWoWFlavorBCC = "wow_burning_crusade";
        /// <summary>
        /// Returned by GetGameVersionFlavor when no detection step finds a flavor.
        /// </summary>
        public static readonly string kWoWFlavorDefault = WoWAddonConstants.kWoWFlavorRetail;

        /// <summary>
        /// ExtractFromProcess matches these names against lowercased subfolder names of the install
        /// folder, so all of them are kept in lowercase.
        /// </summary>
        public static readonly string kWoWProcessRetailFile = "world of warcraft.app";
        public static readonly string kWoWProcessRetailPtrFile = "world of warcraft test.app";
        public static readonly string kWoWProcessRetailBetaFile = "world of warcraft beta.app";
        public static readonly string kWoWProcessClassicFile = "world of warcraft classic.app";
        public static readonly string kWoWProcesClassicPtrFile = "world of warcraft classic test.app";
        public static readonly string kWoWProcessClassicBetaFile = "world of warcraft classic beta.app";

        public static readonly string[] kWoWProcessesRetail = {
            kWoWProcessRetailFile,
            kWoWProcessRetailPtrFile,
            kWoWProcessRetailBetaFile
        };

        public static readonly string[] kWoWProcessesClassic =
        {
            WoWAddonConstants.kWoWProcessClassicFile
        };

        /// <summary>
        /// Holds the classic test and classic beta names and maps them to the BCC tag, while
        /// kWoWProcessesClassic holds only the plain classic name.
        /// </summary>
        public static readonly string[] kWoWProcessesTBC =
        {
            WoWAddonConstants.kWoWProcesClassicPtrFile,
            WoWAddonConstants.kWoWProcessClassicBetaFile
        };

        /// <summary>
        /// No name appears in two groups, so whichever order the dictionary is enumerated in, at
        /// most one group can match.
        /// </summary>
        public static readonly Dictionary<string[], string> kWoWProcessesToFlavorsMappings = new Dictionary<string[], string> {
            { WoWAddonConstants.kWoWProcessesRetail, WoWAddonConstants.kWoWFlavorRetail },
            { WoWAddonConstants.kWoWProcessesClassic, WoWAddonConstants.kWoWFlavorClassic },
            { WoWAddonConstants.kWoWProcessesTBC, WoWAddonConstants.kWoWFlavorBCC },
        };

        /// <summary>
        /// Exact lowercase install folder names. "_classic_" marks the BCC tag while
        /// "_classic_era_" marks the classic tag. The retail, PTR and beta names are only used for
        /// display names.
        /// </summary>
        public static readonly string kPathBeta = "_beta_";
        public static readonly string kPathClassic = "_classic_era_";
        public static readonly string kPathClassicBeta = "_classic_era_beta_";
        public static readonly string kPathClassicPTR = "_classic_era_ptr_";
        public static readonly string kPathBCC = "_classic_";
        public static readonly string kPathBCCBeta = "_classic_beta_";
        public static readonly string kPathBCCPTR = "_classic_ptr_";
        public static readonly string kPathRetail = "_retail_";
        public static readonly string kPathRetailPTR = "_ptr_";

        /// <summary>
        /// ExtractFromPath checks the BCC list first and then this one; because the lists share no
        /// entries, the order does not change the result.
        /// </summary>
        public static readonly string[] kWoWPathsClassic = {
            WoWAddonConstants.kPathClassic,
            WoWAddonConstants.kPathClassicBeta,
            WoWAddonConstants.kPathClassicPTR,
        };

        public static readonly string[] kWoWPathsBCC = {
            WoWAddonConstants.kPathBCC,
            WoWAddonConstants.kPathBCCBeta,
            WoWAddonConstants.kPathBCCPTR,
        };

        public static readonly string kFlavorFriendlyNameRetail = "Retail";
        public static readonly string kFlavorFriendlyNameRetailPTR = "Retail PTR";
        public static readonly string kFlavorFriendlyNameBeta = "Beta";
        public static readonly string kFlavorFriendlyNameClassic = "Classic";
        public static readonly string kFlavorFriendlyNameClassicPTR = "Classic PTR";
        public static readonly string kFlavorFriendlyNameClassicBeta = "Classic Beta";
        public static readonly string kFlavorFriendlyNameBCC = "BCC";
        public static readonly string kFlavorFriendlyNameBCCPTR = "BCC PTR";
        public static readonly string kFlavorFriendlyNameBCCBeta = "BCC Beta";

        /// <summary>
        /// Tags read from the flavor info file map to flavors through kWoWFlavorFileMappings. For
        /// example, "wow_classic_era_ptr" gives "wow_classic", while "wow_classic" gives
        /// "wow_burning_crusade".
        /// </summary>
        public static readonly string[] kWoWFlavorMappingRetail = { "wow", "wowt", "wow_beta", "wowz", "wowe1", "wowe2", 
          "wowe3", "wowdev", "wowdemo", "wowv", "wowv2" };
        public static readonly string[] kWoWFlavorMappingClassic = { "wow_classic_era", "wow_classic_era_ptr", "wow_classic_era_beta" };
        public static readonly string[] kWoWFlavorMappingTBC = { "wow_classic", "wow_classic_beta", "wow_classic_ptr"  };

        public static readonly Dictionary<string[], string> kWoWFlavorFileMappings =
            new Dictionary<string[], string> {
            { WoWAddonConstants.kWoWFlavorMappingRetail, WoWAddonConstants.kWoWFlavorRetail },
            { WoWAddonConstants.kWoWFlavorMappingClassic, WoWAddonConstants.kWoWFlavorClassic },
            { WoWAddonConstants.kWoWFlavorMappingTBC, WoWAddonConstants.kWoWFlavorBCC },
        };
    }
}
