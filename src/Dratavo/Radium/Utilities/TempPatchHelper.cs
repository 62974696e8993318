/*
 * Decides whether a game instance's version flavor changed and how its display name follows a
 * switch to the BCC flavor. A change counts when a previously set flavor differs from the new one.
 * It also counts when no flavor was set before and the new instance is a WoW install with the BCC
 * flavor, in a folder whose name equals kPathBCC.
 */
using System.IO;
using Dratavo.Radium.Games;

namespace Dratavo.Radium.Utilities
{
    /// <summary>
    /// This class is used for temporary patches
    /// which can be removed soon.
    /// </summary>
    internal class TempPatchHelper
    {
        public static bool IsWoWClassicToBccConversion(IGameInstance instance)
        {
            if (!WoWGameVersionFlavorDetection.IsWoW(instance))
            {
                return false;
            }

            if (!IsOldWoWClassicPath(new DirectoryInfo(instance.InstallPath).Name))
            {
                return false;
            }

            return instance.GameVersionFlavor == WoWAddonConstants.kWoWFlavorBCC;
        }

        public static bool CheckIsFlavorConverted(IGameInstance prevInstance, IGameInstance newInstance)
        {
            if (prevInstance.GameVersionFlavor == newInstance.GameVersionFlavor)
            {
                return false;
            }

            // Any differing previous flavor counts as converted, including a change to null.
            if (prevInstance.GameVersionFlavor != null)
            {
                return true;
            }

            return IsWoWClassicToBccConversion(newInstance);
        }

        public static string GetWoWGameInstanceNameAfterFlavorConversion(string oldName, string flavor, bool wasInstanceNameManuallyChanged)
        {
            if (wasInstanceNameManuallyChanged)
            {
                return oldName;
            }

            if (flavor != WoWAddonConstants.kWoWFlavorBCC)
            {
                return oldName;
            }

            // Replace swaps every occurrence of the Classic friendly name, not only the prefix.
            // Names with neither prefix get one added, so Main becomes BCC - Main.
            if (oldName.StartsWith(WoWAddonConstants.kFlavorFriendlyNameClassic))
            {
                return oldName.Replace(WoWAddonConstants.kFlavorFriendlyNameClassic, WoWAddonConstants.kFlavorFriendlyNameBCC);
            }
            
            if (oldName.StartsWith(WoWAddonConstants.kFlavorFriendlyNameBCC))
            {
                return oldName;
            }

            return $"BCC - {oldName}";
        }

        private static bool IsOldWoWClassicPath(string wowFolderName)
        {
            return wowFolderName == WoWAddonConstants.kPathBCC;
        }
    }
}
