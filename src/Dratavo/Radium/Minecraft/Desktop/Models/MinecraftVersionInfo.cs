/*
 * Pairs a numeric game version ID with its version string and marks both for Json.NET
 * serialization.
 */
using Dratavo.Radium.Desktop.Framework;
using Newtonsoft.Json;

namespace Dratavo.Radium.Minecraft.Desktop.Models
{
	/// <summary>
	/// Structure containing Minecraft version information.
	/// </summary>
	public class MinecraftVersionInfo : IDesktopAdapterModel
	{
		#region Properties

		/// <summary>
		/// The JsonProperty attribute lets Json.NET write this property despite its private setter.
		/// </summary>
		[JsonProperty]
		public int GameVersionID { get; private set; }

		[JsonProperty]
		public string VersionString { get; private set; }

		#endregion Properties

		#region Constructors

		public MinecraftVersionInfo(int id, string versionString)
		{
			this.GameVersionID = id;
			this.VersionString = versionString;
		}

		#endregion Constructors
	}
}
