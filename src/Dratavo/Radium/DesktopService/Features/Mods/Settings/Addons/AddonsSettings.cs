using System;
using Dratavo.Radium.DesktopService.Framework;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Dratavo.Radium.DesktopService.Features.Mods.Settings.Addons
{
    /// <summary>
    /// Add-on pipeline settings. A null property means the value was not supplied.
    /// </summary>
    public class AddonsSettings : IDesktopServiceModel
    {
        [JsonProperty("updateFrequencyInSecs")] public int? UpdateFrequencyInSecs { get; set; }

        /// <summary>
        ///     Defines the maximum amount of concurrent downloads the content pipeline can work on at any time
        /// </summary>
        [JsonProperty("simultaneousDownloads")] public int? SimultaneousDownloads { get; set; }

        /// <summary>
        ///     Defines the maximum context size of the backup system
        /// </summary>
        [JsonProperty("backupSpaceInBytes")] public int? BackupSpaceInBytes { get; set; }

        /// <summary>
        /// Defines the amount of time individual file downloads have before timing out and failing.
        /// </summary>
        [JsonProperty("downloadTimeoutInSecs")] public int? DownloadTimeoutInSecs { get; set; }

        /// <summary>
        /// Accepts a parsed JObject or a raw JSON string. Any other type fails the cast, and the
        /// error is rethrown with an example of valid JSON.
        /// </summary>
        public static AddonsSettings FromJson(object json)
        {
            try
            {
                if (json is JObject jsonObject)
                {
                    return jsonObject.ToObject<AddonsSettings>();
                }

                return JsonConvert.DeserializeObject<AddonsSettings>((string) json);
            }
            catch (Exception ex)
            {
                // Only the example needs these values; they are not defaults.
                string sampleSettings = JsonConvert.SerializeObject(new AddonsSettings
                {
                    SimultaneousDownloads = 2,
                    BackupSpaceInBytes = 5
                });
                throw new Exception("Invalid parameter (example: " + sampleSettings + ")", ex);
            }
        }
    }
}
