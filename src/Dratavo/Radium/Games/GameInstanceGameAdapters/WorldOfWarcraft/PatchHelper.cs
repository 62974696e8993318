using Dratavo.Domain.Games.Instance;
using Dratavo.Radium.Games.GameInstanceGameAdapters.WorldOfWarcraft;
using System;
using System.IO;
using System.Linq;

namespace Dratavo.Radium.Games.GameInstanceGameAdapters.WorldOfWarcraft
{
    class PatchHelper
    {
        public static bool IsWoWClassicToWotlkConversion(IGameInstance instance)
        {
            if (!WoWGameVersionFlavorDetection.IsWoW(instance))
            {
                return false;
            }

            var dirInfo = new DirectoryInfo(instance.InstallPath);
            if (!IsOldWoWClassicPath(dirInfo.Name))
            {
                return false;
            }

            return instance.GameVersionFlavor == WoWAddonConstants.kWoWFlavorClassic;
        }

        public static bool CheckIsFlavorConverted(IGameInstance prevInstance, IGameInstance newInstance)
        {
            bool flavorUnchanged = prevInstance.GameVersionFlavor == newInstance.GameVersionFlavor;
            if (flavorUnchanged)
            {
                return false;
            }

            bool hadFlavorBefore = prevInstance.GameVersionFlavor != null;
            if (hadFlavorBefore)
            {
                return true;
            }

            return IsWoWClassicToWotlkConversion(newInstance);
        }

        public static string GetWoWGameInstanceNameAfterFlavorConversion(string oldName, string flavor, bool wasInstanceNameManuallyChanged)
        {
            if (wasInstanceNameManuallyChanged)
            {
                return oldName;
            }

            if (flavor != WoWAddonConstants.kWoWFlavorClassic)
            {
                return oldName;
            }

            var hadClassicNameBefore = oldName.StartsWith(WoWAddonConstants.kFlavorFriendlyNameClassic);
            if (hadClassicNameBefore)
            {
                //We were on Classic before, the wotlk-classic flavor also uses the name_Classic.
                return oldName.Replace(WoWAddonConstants.kFlavorFriendlyNameClassic, WoWAddonConstants.kFlavorFriendlyNameWotlkClassic);
            }

            var hadWotlkClassicNameBefore = oldName.StartsWith(WoWAddonConstants.kFlavorFriendlyNameWotlkClassic);
            if(hadWotlkClassicNameBefore)
            {
                return oldName;
            }
            //the old name was set by the user and thus is a custom name, so add the wotlk name in front of its old name
            //we need this to be distinguishable from other user defined new names
            return WoWAddonConstants.kFlavorFriendlyNameWotlkClassic + " - " + oldName;
        }

        private static bool IsOldWoWClassicPath(string wowFolderName) //check for a specific folder name to make sure we really do have a path to the wow installation
        {
            return wowFolderName == WoWAddonConstants.kPathWotlk;
        }
    }
}
