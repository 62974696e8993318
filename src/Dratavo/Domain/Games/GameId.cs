/*
 * Numeric game identifiers, cast to and from int elsewhere. Unknown (-1) is the key
 * GameSpecificationsService requires for its default service.
 */
namespace Dratavo.Domain.Games
{
    public enum GameId
    {
        Unknown = -1,
        WorldOfWarcraft = 1,
        Minecraft = 432,
        MinecraftDungeons = 69271,
        StardewValley = 669,
        Sims4 = 78062,
        Palworld = 85196,
        Windrose = 99078,
        Subnautica2 = 99704,
        Solarpunk = 101611,
        TheBloodOfDawnwalker = 104883,
        RSDragonwilds = 104924,
        Hytale = 70216,
    }
}
