/*
 * Extends the base Manifest with a "minecraft" JSON section that holds the game settings.
 */
using System.Reflection;
using Dratavo.Domain.Modpacks;
using Dratavo.Radium.InstallManagement;
using Newtonsoft.Json;

namespace Dratavo.Radium.Minecraft
{
	[Obfuscation(ApplyToMembers = true)]
	public class MinecraftModpackManifest : Manifest
	{
		[JsonProperty(PropertyName = "minecraft")]
		public MinecraftModpackManifestGameSettings Minecraft { get; set; }
	}
}
