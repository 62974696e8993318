/*
 * This JSON body names one game instance by its gameInstanceGuid field and has nothing else.
 */
using Newtonsoft.Json;

namespace Dratavo.Radium.DesktopService.Features.Mods.Contracts
{
    public class AddonSyncSaveBackupRequest
    {
        [JsonProperty("gameInstanceGuid")]
        public string GameInstanceGuid { get; set; }
    }
}
