/*
 * Names the two manifest kinds; minecraftModpack, as value 0, is the default.
 */
using System.Reflection;

namespace Dratavo.Radium.Minecraft.Models
{
    [Obfuscation(ApplyToMembers = true)]
    public enum ManifestType
    {
        minecraftModpack,
        minecraftLegacyFTBModpack
    }
}
