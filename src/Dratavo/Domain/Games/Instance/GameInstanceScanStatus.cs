/*
 * Scan level for a game instance: none, refresh or full.
 */
namespace Dratavo.Domain.Games.Instance
{
    public enum GameInstanceScanStatus
    {
        None,
        Refresh,
        Full
    }
}
