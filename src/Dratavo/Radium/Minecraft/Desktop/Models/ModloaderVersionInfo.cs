using Newtonsoft.Json;
using Dratavo.Radium.Desktop.Framework;

namespace Dratavo.Radium.Minecraft.Desktop.Models
{
	/// <summary>
	/// Data structure containing modloader version information
	/// </summary>
	public class ModloaderVersionInfo : IDesktopAdapterModel
	{
		#region Properties

		/// <summary>
		/// Omitted from JSON output when null rather than written as null.
		/// </summary>
		[JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
		public string Name { get; private set; }

		/// <summary>
		/// NullValueHandling has no effect on a bool, which is never null, so false is still
		/// written.
		/// </summary>
		[JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
		public bool IsLatest { get; private set; }

		[JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
		public bool IsRecommended { get; private set; }

		/// <summary>
		/// Omitted when null, so a reader of the JSON must treat a missing field as having no
		/// target version.
		/// </summary>
		[JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
		public string MinecraftVersion { get; private set; }

		#endregion Properties

		#region Constructors

		/// <summary>
		/// Default constructor.
		/// </summary>
		/// <param name="name">The name of the modloader version.</param>
		/// <param name="isLatest">Whether this is the latest modloader version.</param>
		/// <param name="isRecommended">Whether this is the recommended modloader version.</param>
		/// <param name="minecraftVersion">The Minecraft version this modloader version targets.</param>
		public ModloaderVersionInfo(string name, bool isLatest, bool isRecommended, string minecraftVersion)
		{
			this.Name = name;
			this.IsLatest = isLatest;
			this.IsRecommended = isRecommended;
			this.MinecraftVersion = minecraftVersion;
		}

		#endregion Constructors
	}
}
