/*
 * Holds the fixed names and lookup tables that tell one game flavor from another: executable and
 * process file names, install directory markers, branch strings from a flavor info file, numeric
 * version type ids and display names. Related strings are grouped into arrays, and those arrays
 * serve as dictionary keys that map each group to a FlavorType, so a caller finds a flavor by
 * searching for the array that contains a name. Every member is a static readonly field set by one
 * static initializer that runs in textual order, so a field may only refer to fields declared
 * above it.
 */
using System;
using System.Collections.Generic;

namespace Dratavo.Games.Wow
{
    internal static class Constants
    {
        public static readonly int kWoWGameID = 1;

        /// <summary>
        /// These names use mixed case, while the process file names further down are all lower
        /// case, so "WowB.exe" and "wowb.exe" only match under a comparison that ignores case.
        /// </summary>
        public static readonly string kWowBetaExeName = "WowB.exe";
        public static readonly string kWowBeta64BitExeName = "WowB-64.exe";
        public static readonly string kWowPtrExeName = "WowT.exe";
        public static readonly string kWowPtr64BitExeName = "WowT-64.exe";
        public static readonly string kWoWFlavorInfoFile = ".flavor.info";
        public static readonly string kWoWFlavorRetail = "wow_retail";
        public static readonly string kWoWFlavorClassicEra = "wow_classic";
        public static readonly string kWoWFlavorClassic = "wow_wotlk_classic";
        public static readonly string kWoWFlavorClassicBeta = "wow_classic_beta";
        /// <summary>
        /// Copied from kWoWFlavorRetail when the class initializes; this works only because that
        /// field is declared above, and moving this line higher would leave it null.
        /// </summary>
        public static readonly string kWoWFlavorDefault = kWoWFlavorRetail;

        /// <summary>
        /// Only the retail, classic era and Cataclysm ids appear in
        /// kWowFlavorTypeToGameVersionTypeId below; the Burning Crusade and Wrath ids have no entry
        /// there.
        /// </summary>
        public static readonly int kWowFlavorRetailGameVersionType = 517;
        public static readonly int kWowFlavorClassicEraGameVersionType = 67408;
        public static readonly int kWowFlavorBurningCrusadeGameVersionType = 73246;
        public static readonly int kWowFlavorWrathOfLichKingVersionType = 73713;
        public static readonly int kWowFlavorClassicCataclymVersionType = 77522;

        // Flavor process file mappings
        public static readonly string kWoWProcessRetailFile = "wow.exe";
        public static readonly string kWoWProcessRetailPtrFile = "wowt.exe";
        public static readonly string kWoWProcessRetailBetaFile = "wowb.exe";

        public static readonly string kWoWProcessClassicFile = "wowclassic.exe";
        public static readonly string kWoWProcesClassicPtrFile = "wowclassict.exe";
        public static readonly string kWoWProcessClassicBetaFile = "wowclassicb.exe";

        /// <summary>
        /// Each process array is one group of file names, and its reference serves as a key in
        /// kWoWProcessesToFlavorsMappings.
        /// </summary>
        public static readonly string[] kWoWProcessesRetail = new[]
        {
            kWoWProcessRetailFile,
            kWoWProcessRetailPtrFile,
            kWoWProcessRetailBetaFile,
        };

        public static readonly string[] kWoWProcessesClassicEra = new[]
        {
            kWoWProcessClassicFile,
        };

        public static readonly string[] kWoWProcessesClassic = new[]
        {
            kWoWProcesClassicPtrFile,
        };

        public static readonly string[] kWoWProcessesBeta = new[]
        {
            kWoWProcessClassicBetaFile,
        };

        /// <summary>
        /// Arrays compare by reference, so looking up a newly built array never finds an entry. A
        /// caller has to walk the entries and test membership; for example "wowclassicb.exe" is
        /// found in kWoWProcessesBeta and yields ClassicCataclysm, the same flavor as
        /// kWoWProcessesClassic.
        /// </summary>
        public static readonly Dictionary<string[], FlavorType> kWoWProcessesToFlavorsMappings = new Dictionary<string[], FlavorType>
        {
            {kWoWProcessesRetail, FlavorType.Retail},
            {kWoWProcessesClassicEra, FlavorType.ClassicEra},
            {kWoWProcessesClassic, FlavorType.ClassicCataclysm},
            {kWoWProcessesBeta, FlavorType.ClassicCataclysm}
        };

        /// <summary>
        /// The indexer throws KeyNotFoundException for any FlavorType not listed here, while
        /// TryGetValue returns false, so a new flavor needs an entry before its id can be read.
        /// </summary>
        public static readonly Dictionary<FlavorType, Int32> kWowFlavorTypeToGameVersionTypeId = new Dictionary<FlavorType, int>
        {
            {FlavorType.Retail,             kWowFlavorRetailGameVersionType},
            {FlavorType.ClassicEra,         kWowFlavorClassicEraGameVersionType },
            {FlavorType.ClassicCataclysm,   kWowFlavorClassicCataclymVersionType },
        };

        // Flavor directory path mappings
        public static readonly string kPathBeta = "_beta_";
        /// <summary>
        /// These markers overlap. "_classic_" occurs inside "_classic_era_", "_classic_era_beta_"
        /// and "_classic_era_ptr_". "_beta_" and "_ptr_" occur inside the classic beta and PTR
        /// markers. A substring test must therefore try the longer markers first.
        /// </summary>
        public static readonly string kPathClassicEra = "_classic_era_";
        public static readonly string kPathClassicEraBeta = "_classic_era_beta_";
        public static readonly string kPathClassicEraPTR = "_classic_era_ptr_";

        public static readonly string kPathClassic = "_classic_";
        public static readonly string kPathClassicBeta = "_classic_beta_";
        public static readonly string kPathClassicPTR = "_classic_ptr_";

        public static readonly string kPathRetail = "_retail_";
        public static readonly string kPathRetailPTR = "_ptr_";
        public static readonly string kPathRetailPTR2 = "_ptr2_";
        public static readonly string kPathRetailPTRX = "_xptr_";

        public static readonly string[] kWoWPathsClassicEra = new[]
        {
            kPathClassicEra,
            kPathClassicEraBeta,
            kPathClassicEraPTR
        };

        public static readonly string[] kWoWPathsClassic = new[]
        {
            kPathClassic,
            kPathClassicBeta,
            kPathClassicPTR
        };

        /// <summary>
        /// Being empty, this array matches nothing when searched, so it has no effect until names
        /// are added.
        /// </summary>
        public static readonly string[] kWoWPathsClassicNext = new string[]
        {
            // Leave this array empty, unless crazy alt-ptr-"modpack" releases again, or a new flavor comes along.
        };

        // Flavor Info 'flavor-friendly' and 'branch' mapping strings
        public static readonly string kFlavorFriendlyNameDefault = "World of Warcraft";

        public static readonly string kFlavorFriendlyNameRetail = "Retail";
        public static readonly string kFlavorFriendlyNameRetailPtr = "Retail PTR";
        public static readonly string kFlavorFriendlyNameRetailPtrX = "Retail PTR X";
        public static readonly string kFlavorFriendlyNameRetailBeta = "Retail Beta";
        public static readonly string kFlavorFriendlyNameBeta = "Beta";

        /// <summary>
        /// Two era PTR names exist: "Classic PTR" is reached from the branch "wow_classic_era_ptr",
        /// and "Classic Era PTR" from the directory marker "_classic_era_ptr_".
        /// </summary>
        public static readonly string kFlavorFriendlyNameClassicEra = "Classic";
        public static readonly string kFlavorFriendlyNameClassicEraPtr = "Classic PTR";
        public static readonly string kFlavorFriendlyNameClassicEraBeta = "Classic Beta";
        public static readonly string kFlavorFriendlyNameClassicEraPTR = "Classic Era PTR";

        public static readonly string kFlavorFriendlyNameClassic = "Cataclysm Classic";
        public static readonly string kFlavorFriendlyNameClassicPtr = "Cataclysm PTR";
        public static readonly string kFlavorFriendlyNameClassicBeta = "Cataclysm Classic Beta";

        // Flavor Info 'branch' file to flavor type mappings
        public static readonly string[] kWoWFlavorMappingRetail = new[]
        {
            "wow",
            "wowt",
            "wow_beta",
            "wowe1",
            "wowe2",
            "wowe3",
            "wowdev",
            "wowdev3",
            "wowdemo",
            "wowv2",
            "wowv3",
            "wowxptr",
            "wowlivetest",
        };

        /// <summary>
        /// Branch strings here and in the neighbouring arrays act as keys for
        /// kWoWFlavorFileMappings, so a branch should appear in only one array; otherwise the
        /// flavor a search returns depends on the order of the entries.
        /// </summary>
        public static readonly string[] kWoWFlavorMappingClassicEra = new[]
        {
            "wowz",
            "wowv4",
            "wow_classic_era",
            "wow_classic_era_beta",
            "wow_classic_era_ptr",
        };

        public static readonly string[] kWoWFlavorMappingClassic = new[]
        {
            "wowv",
            "wowdev2",
            "wow_classic_beta",
            "wow_classic",
            "wow_classic_ptr",
        };

        public static readonly string[] kWoWFlavorMappingClassicNext = new string[]
        {
            // Leave this array empty, unless crazy alt-ptr-"modpack" releases again, or a new flavor comes along.
        };

        /// <summary>
        /// Like the process mapping, this is keyed by array reference and is searched by
        /// membership. The empty ClassicNext array is a separate instance, so it is a distinct key
        /// and cannot collide with the others, and it never matches.
        /// </summary>
        public static readonly Dictionary<string[], FlavorType> kWoWFlavorFileMappings = new Dictionary<string[], FlavorType>
        {
            {kWoWFlavorMappingRetail, FlavorType.Retail},
            {kWoWFlavorMappingClassicEra, FlavorType.ClassicEra},
            {kWoWFlavorMappingClassic, FlavorType.ClassicCataclysm},
            {kWoWFlavorMappingClassicNext, FlavorType.ClassicCataclysm},
        };

        /// <summary>
        /// Branch strings and directory markers share one dictionary with the default
        /// case-sensitive comparer, so "WOW" finds nothing. All keys must stay distinct: a
        /// duplicate makes the collection initializer throw ArgumentException during static
        /// initialization, and the whole class then fails with TypeInitializationException. Only
        /// the classic era and classic directory markers have entries, so a lookup of "_retail_"
        /// finds nothing.
        /// </summary>
        public static readonly Dictionary<String, String> kWoWFlavorBranchToFlavorFriendlyNameMapping = new Dictionary<String, String>
        {
            { "wow"                 , kFlavorFriendlyNameRetail },
            { "wowt"                , kFlavorFriendlyNameRetailPtr },
            { "wow_beta"            , kFlavorFriendlyNameRetailBeta },
            { "wowxptr"             , kFlavorFriendlyNameRetailPtrX },

            { "wow_classic_era"     , kFlavorFriendlyNameClassicEra },
            { "wow_classic_era_beta", kFlavorFriendlyNameClassicEraBeta },
            { "wow_classic_era_ptr" , kFlavorFriendlyNameClassicEraPtr },

            { "wow_classic"         , kFlavorFriendlyNameClassic },
            { "wow_classic_beta"    , kFlavorFriendlyNameClassicBeta },
            { "wow_classic_ptr"     , kFlavorFriendlyNameClassicPtr },

            {kPathClassicEra        , kFlavorFriendlyNameClassicEra },
            {kPathClassicEraBeta    , kFlavorFriendlyNameClassicEraBeta },
            {kPathClassicEraPTR     , kFlavorFriendlyNameClassicEraPTR },

            {kPathClassic           , kFlavorFriendlyNameClassic },
            {kPathClassicBeta       , kFlavorFriendlyNameClassicBeta },
            {kPathClassicPTR        , kFlavorFriendlyNameClassicPtr },
        };
    }
}
