using Newtonsoft.Json;

namespace Dratavo.Radium.DesktopService.Features.Mods.Contracts
{
    /// <summary>
    /// Request body naming which game instance should have its addon backup restored.
    /// </summary>
    public class AddonSyncRestoreBackupRequest
    {
        /// <summary>
        /// The game instance identifier
        /// </summary>
        [JsonProperty("gameInstanceGuid")]
        public string GameInstanceGuid { get; set; }
    }
}
