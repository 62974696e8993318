/*
 * Stores format 1 resolution values as strings and normalizes them in the setters, which run both
 * when the helper assigns values and when JSON is read.
 */
using Newtonsoft.Json;
using System.Reflection;

namespace Dratavo.Games.Minecraft.Launcher.Profiles.Version1
{
    [Obfuscation(ApplyToMembers = true)]
    public class ResolutionVersion1
    {
        /// <summary>
        /// Stays null until the setter runs, so an unset field is omitted on save.
        /// </summary>
        private string _height;

        private string _width;

        [JsonProperty(PropertyName = "width")]
        public string Width
        {
            get { return _width; }
            set
            {
                int width;
                // Null or non-numeric input falls back to the default, so "abc" gives "1024";
                // negative numbers pass unchanged, so "-5" stays "-5".
                if (!int.TryParse(value, out width))
                {
                    width = 1024; // default to 1024
                }

                // Example: "12000" becomes "9999".
                if (width > 9999)
                {
                    width = 9999; // cap at 9999
                }

                _width = width.ToString();
            }
        }

        [JsonProperty(PropertyName = "height")]
        public string Height
        {
            get { return _height; }
            set
            {
                int height;
                // Same rules as Width, with 768 as the fallback.
                if (!int.TryParse(value, out height))
                {
                    height = 768; // default to 768
                }

                if (height > 9999)
                {
                    height = 9999; // cap at 9999
                }

                _height = height.ToString();
            }
        }
    }
}
