using Dratavo.Radium.Addons.Enumerations;

namespace Dratavo.Radium.Games
{
    /// <summary>
    /// Result of detecting an installed instance of a game
    /// </summary>
    public class DetectGameInstanceResult
    {
        /// <summary>
        /// Instance is meaningful only for a status that reports a found game.
        /// </summary>
        public DetectGameInstanceStatus Status { get; set; }

        public IGameInstance Instance { get; set; }
    }
}
