/*
 * Stores a window's position, size and maximize flag as JSON. The position is kept as whole
 * numbers, while width and height are doubles and may hold fractional values.
 */
using Newtonsoft.Json;

namespace Dratavo.Radium.Desktop.Models.Settings.Laguna
{
    public class WindowBounds
    {
        [JsonProperty("x")]
        public int X
        {
            get;
            set;
        }

        [JsonProperty("y")]
        public int Y
        { 
            get;
            set;
        }

        [JsonProperty("width")]
        public double Width
        {
            get;
            set;
        }

        [JsonProperty("height")]
        public double Height
        {
            get;
            set;
        }

        [JsonProperty("maximize")]
        public bool Maximize
        {
            get;
            set;
        }
    }
}
