using Dratavo.Radium.Desktop.Framework;
using Newtonsoft.Json;

namespace Dratavo.Radium.Desktop.Models.Addons
{
    /// <summary>
    /// Contains data for an addon category from LandeZo.
    /// </summary>
    public class AddonCategorySectionInfo : IDesktopAdapterModel
    {
        /// <summary>
        /// Gets the unique identifier for this category.
        /// </summary>
        [JsonProperty]
        public int ID { get; private set; }
        /// <summary>
        /// Gets the display name of this category.
        /// </summary>
        [JsonProperty]
        public string Name { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="AddonCategorySectionInfo"/> class.
        /// </summary>
        /// <param name="id">
        /// The unique identifier for the category.
        /// </param>
        /// <param name="name">
        /// The display name of the category.
        /// </param>
        public AddonCategorySectionInfo(int id, string name)
        {
            // The setters are private, so Newtonsoft.Json can only fill ID and Name because of the
            // JsonProperty attributes; this constructor is the only way other code sets them.
            ID = id;
            Name = name;
        }
    }
}
