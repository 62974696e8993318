/*
 * Integer screen size written as the resolution of format 2 and 3 profiles, with no range check.
 */
using Newtonsoft.Json;

namespace Dratavo.Games.Minecraft.Launcher.Profiles
{
    public class Resolution
    {
        [JsonProperty(PropertyName = "height")]
        public int Height { get; set; }

        [JsonProperty(PropertyName = "width")]
        public int Width { get; set; }
    }
}
