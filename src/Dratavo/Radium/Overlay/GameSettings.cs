using System.Collections.Generic;
using Dratavo.Radium.DesktopService.Framework;
using Newtonsoft.Json;

namespace Dratavo.Radium.Overlay
{
    /// <summary>
    /// Wraps one draggable component's saved position.
    /// </summary>
    public class Addon : IDesktopServiceModel
    {
        /// <summary>
        /// Position object of this addon.
        /// </summary>
        [JsonProperty("draggablePosition")]
        public DraggablePosition DraggablePosition { get; set; }
    }

    /// <summary>
    /// Edges are kept as strings exactly as the old storage held them, with no unit parsing.
    /// </summary>
    public class DraggablePosition : IDesktopServiceModel
    {
        /// <summary>
        /// Gets or sets the Top position.
        /// </summary>
        [JsonProperty("top")]
        public string Top { get; set; }
        /// <summary>
        /// Gets or sets the Right position.
        /// </summary>
        [JsonProperty("right")]
        public string Right { get; set; }
        /// <summary>
        /// Gets or sets the Bottom position.
        /// </summary>
        [JsonProperty("bottom")]
        public string Bottom { get; set; }
        /// <summary>
        /// Gets or sets the Left position.
        /// </summary>
        [JsonProperty("left")]
        public string Left { get; set; }
    }

    /// <summary>
    /// Per-game overlay state, keyed by game ID in OverlaySettings.
    /// </summary>
    public class GameSettings: IDesktopServiceModel
    {
		public GameSettings()
		{
			// Addons is read-only from outside, so it must exist from construction for callers to
			// add to it.
			Addons = new Dictionary<DraggableComponent, Addon>();
		}
        /// <summary>
        /// Flag indicating if the user ever had the game settings open before, used to omit autoshowing it on platform login.
        /// </summary>
        [JsonProperty("hasOpened")]
        public bool HasOpened { get; set; }

        /// <summary>
        /// Collection of addon objects, by component.
        /// </summary>
        [JsonProperty("addons")]
        public IDictionary<DraggableComponent, Addon> Addons { get; private set; }
    }
}
