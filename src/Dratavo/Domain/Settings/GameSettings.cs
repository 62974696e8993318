/*
 * Per-game settings: the game id, an auto-scan switch and an untyped config object.
 */
namespace Dratavo.Domain.Settings
{
    public class GameSettings
    {
        public int GameID { get; set; }

        public bool ShouldAutoScanGameInstance { get; set; }

        public object GameConfig { get; set; }
    }
}
