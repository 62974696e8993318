/*
 * Manifest kinds, numbered explicitly from zero so stored values keep their meaning.
 */
using System.Reflection;

namespace Dratavo.Radium.InstallManagement
{
    [Obfuscation(ApplyToMembers = true)]
    public enum ManifestType
    {
        minecraftModpack = 0,
        minecraftLegacyFTBModpack = 1,
        modpack = 2
    }
}
