using Dratavo.Domain.Games;

namespace Dratavo.TechService.Projects.Analytics;

/// <summary>
/// The games whose installs the disk size tallies count, by their ids.
/// </summary>
internal static class GameRegistry
{
    public const int WorldOfWarcraftGame = (int)GameId.WorldOfWarcraft;

    public static readonly RegisteredGame Minecraft = new RegisteredGame(GameId.Minecraft);

    internal class RegisteredGame
    {
        public RegisteredGame(GameId id)
        {
            Id = (int)id;
        }

        public int Id { get; }
    }
}
