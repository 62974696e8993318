/*
 * Subnautica 2 category identifiers that select scanning, folder and unpacking behaviour.
 */
namespace Dratavo.Games.Subnautica2.Specifications
{
    internal enum CategoryClasses
    {
        Mods = 10795,
        BlueprintMods = 10796,
        UE4SSMods = 10797,
    }
}
