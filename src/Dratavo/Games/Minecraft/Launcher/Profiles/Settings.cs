/*
 * Global launcher settings for formats 2 and 3. The profile helper replaces this object on every
 * write and sets only KeepLauncherOpen and ShowGameLog. The other flags are therefore saved as
 * false, and the null Locale is dropped from the output.
 */
using Newtonsoft.Json;
using System.Reflection;

namespace Dratavo.Games.Minecraft.Launcher.Profiles
{
    [Obfuscation(ApplyToMembers = true)]
    public class Settings
    {
        [JsonProperty(PropertyName = "locale")]
        public string Locale { get; set; }

        [JsonProperty(PropertyName = "showMenu")]
        public bool ShowMenu { get; set; }

        [JsonProperty(PropertyName = "keepLauncherOpen")]
        public bool KeepLauncherOpen { get; set; }

        [JsonProperty(PropertyName = "showGameLog")]
        public bool ShowGameLog { get; set; }

        [JsonProperty(PropertyName = "crashAssistance")]
        public bool CrashAssistance { get; set; }

        [JsonProperty(PropertyName = "enableAnalytics")]
        public bool EnableAnalytics { get; set; }

        [JsonProperty(PropertyName = "enableSnapshots")]
        public bool EnableSnapshots { get; set; }

        [JsonProperty(PropertyName = "enableHistorical")]
        public bool EnableHistorical { get; set; }

        [JsonProperty(PropertyName = "enableAdvanced")]
        public bool EnableAdvanced { get; set; }
    }
}
