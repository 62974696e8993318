/*
 * Determines which WoW flavor an install belongs to and a display name for it, returning null when
 * the instance's game type ID is not the WoW ID. GetGameVersionFlavor runs the cascade documented
 * on it, and each step draws on the WoWAddonConstants tables. GetGameVersionFlavorFriendlyName
 * instead maps the install folder's own name to a display name. When that fails, it converts the
 * instance's stored GameVersionFlavor. All matching is done on lowercased names.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Dratavo.Logging;

namespace Dratavo.Radium.Games
{

    internal class WoWGameVersionFlavorDetection
    {
        /**
            * Determine flavor associated for game install and detect from most accurate method to default.
            *  1. Installation Flavor File
            *  2. Installation Path
            *  3. Active Game Process
            *  4. Default to kWoWFlavorDefault
            */
        public static string GetGameVersionFlavor(IGameInstance gameInstance)
        {
            if (!IsWoW(gameInstance))
            {
                return null;
            }

            String flavor = ExtractFromFlavorFile(gameInstance);
            if (!String.IsNullOrEmpty(flavor))
            {
                return flavor;
            }

            // One DirectoryInfo is shared by the path step and the process step. InstallPath must
            // be non-null: a null value already throws in Path.Combine during the flavor file
            // step.
            DirectoryInfo installPathInfo = new DirectoryInfo(gameInstance.InstallPath);

            flavor = ExtractFromPath(installPathInfo);
            if (!String.IsNullOrEmpty(flavor))
            {
                return flavor;
            }

            flavor = ExtractFromProcess(installPathInfo);
            if (!String.IsNullOrEmpty(flavor))
            {
                return flavor;
            }

            return WoWAddonConstants.kWoWFlavorDefault;
        }

        public static string GetGameVersionFlavorFriendlyName(IGameInstance gameInstance)
        {
            if (!IsWoW(gameInstance)) {
                return null;
            }

            // The folder name takes priority here, even over the flavor stored on the instance.
            string friendlyFlavor = GetFriendlyNameByPathPart(
                GetFlavorPathPart(gameInstance.InstallPath));

            if (!String.IsNullOrEmpty(friendlyFlavor)) {
                return friendlyFlavor;
            }

            return GetFriendlyNameByVersionFlavor(gameInstance.GameVersionFlavor);
        }

        public static bool IsWoW(IGameInstance gameInstance)
        {
            return gameInstance.GameTypeID == WoWAddonConstants.kWoWGameID;
        }

        private static String ExtractFromPath(System.IO.DirectoryInfo installPath)
        {
            if (!installPath.Exists)
            {
                return null;
            }

            // This is a whole-name match. For example, a folder named "_Classic_Era_" lowercases
            // to "_classic_era_" and gives the classic tag, while "_retail_" matches nothing and
            // returns null.
            var installName = installPath.Name.ToLower();

            if (WoWAddonConstants.kWoWPathsBCC.Contains(installName))
            {
                return WoWAddonConstants.kWoWFlavorBCC;
            }

            if (WoWAddonConstants.kWoWPathsClassic.Contains(installName))
            {
                return WoWAddonConstants.kWoWFlavorClassic;
            }

            return null;
        }

        private static String ExtractFromFlavorFile(IGameInstance gameInstance)
        {

            // The info file is expected directly inside the install folder, not in a subfolder.
            FileInfo flavorFileInfo = GetFileInfo(gameInstance.InstallPath);
            if (!flavorFileInfo.Exists)
            {
                return null;
            }

            String flavorFromFile = ReadFlavorFromFile(flavorFileInfo);
            if (String.IsNullOrEmpty(flavorFromFile))
            {
                return null;
            }

            return ExtractFlavorFromConstantsMappings(flavorFromFile);
        }

        private static FileInfo GetFileInfo(string installPath)
        {
            return new FileInfo(Path.Combine(installPath, WoWAddonConstants.kWoWFlavorInfoFile));
        }

        private static string ReadFlavorFromFile(FileInfo fileInfo)
        {
            try
            {
                // Reads only the second line, because ReadLines streams the file lazily. A file
                // with fewer than two lines makes First throw; that exception is logged here and
                // becomes null. Surrounding spaces are not trimmed, so they prevent a match later.
                return File.ReadLines(fileInfo.FullName).Skip(1).Take(1).First().ToLower();
            }
            catch (Exception ex)
            {
                Logger.Warn(ex, "Could not determine game version flavor tag from flavor file");
            }

            return null;
        }

        private static String ExtractFlavorFromConstantsMappings(String flavorFromFile)
        {
            // Returns the flavor of the group containing the tag. For example, "wowt" is in the
            // retail group and gives "wow_retail", and a tag found in no group returns null.
            foreach (var mapping in WoWAddonConstants.kWoWFlavorFileMappings)
            {
                if (IsFlavorFromFile(mapping.Key, flavorFromFile))
                {
                    return mapping.Value;
                }
            }
            return null;
        }

        private static bool IsFlavorFromFile(string[] mapping, string flavor)
        {
            return mapping.Contains(flavor);
        }

        private static String ExtractFromProcess(DirectoryInfo installPath)
        {
            // A missing folder yields null so detection falls back to the default flavor.
            if (!installPath.Exists)
            {
                return null;
            }

            // Only top-level subfolders are examined. The first one whose lowercased name appears
            // in any process group decides the flavor; for example, a subfolder named like
            // kWoWProcessClassicFile in any letter case gives the classic tag.
            DirectoryInfo[] subDirectories = installPath.GetDirectories();
            foreach (DirectoryInfo subDir in subDirectories)
            {
                foreach (var mapping in WoWAddonConstants.kWoWProcessesToFlavorsMappings)
                {
                    String[] processes = mapping.Key;
                    String subDirName = subDir.Name.ToLower();
                    if (processes.Contains(subDirName))
                    {
                        return mapping.Value;
                    }
                }
            }
            return null;
        }

        private static String GetFlavorPathPart(string installPath)
        {
            // The path goes through Common.IO.Utility.StripTrailingSlash before Name takes its
            // last segment.
            return new DirectoryInfo(Common.IO.Utility.StripTrailingSlash(installPath)).Name;
        }

        private static String GetFriendlyNameByPathPart(string flavorPathPart)
        {
            // Rebuilt on every call. Keys are the lowercase path constants, so the lookup below is
            // an exact match. For example, "_Classic_PTR_" lowercases to "_classic_ptr_" and gives
            // "BCC PTR".
            Dictionary<string, string> flavorPaths = new Dictionary<string, string> {
                { WoWAddonConstants.kPathRetail, WoWAddonConstants.kFlavorFriendlyNameRetail },
                { WoWAddonConstants.kPathBeta, WoWAddonConstants.kFlavorFriendlyNameBeta },
                { WoWAddonConstants.kPathRetailPTR, WoWAddonConstants.kFlavorFriendlyNameRetailPTR },
                { WoWAddonConstants.kPathClassic, WoWAddonConstants.kFlavorFriendlyNameClassic },
                { WoWAddonConstants.kPathClassicBeta, WoWAddonConstants.kFlavorFriendlyNameClassicBeta },
                { WoWAddonConstants.kPathClassicPTR, WoWAddonConstants.kFlavorFriendlyNameClassicPTR },
                { WoWAddonConstants.kPathBCC, WoWAddonConstants.kFlavorFriendlyNameBCC },
                { WoWAddonConstants.kPathBCCBeta, WoWAddonConstants.kFlavorFriendlyNameBCCBeta },
                { WoWAddonConstants.kPathBCCPTR, WoWAddonConstants.kFlavorFriendlyNameBCCPTR },
            };

            flavorPathPart = flavorPathPart.ToLower();
            String friendlyFlavor = string.Empty;
            if(flavorPaths.TryGetValue(flavorPathPart, out friendlyFlavor)) {
                return friendlyFlavor;
            }
            
            // Null tells the caller to fall back to the stored flavor.
            return null;
        }

        /// <summary>
        /// Only the retail and classic tags have their own mapping here. Any other value, including
        /// null, gets the retail display name.
        /// </summary>
        private static String GetFriendlyNameByVersionFlavor(string flavor) {
            if (flavor == WoWAddonConstants.kWoWFlavorRetail) {
                return WoWAddonConstants.kFlavorFriendlyNameRetail;
            }

            if (flavor == WoWAddonConstants.kWoWFlavorClassic) {
                return WoWAddonConstants.kFlavorFriendlyNameClassic;
            }

            return WoWAddonConstants.kFlavorFriendlyNameRetail;
        }
    }
}
