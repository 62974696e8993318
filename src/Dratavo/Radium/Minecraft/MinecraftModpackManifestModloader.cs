/*
 * One entry of the manifest's modLoaders list: the loader id and a primary flag that stays null
 * when the key is absent.
 */
using System.Reflection;
using Dratavo.Domain.Minecraft.ModLoader;
using Dratavo.Domain.Modpacks;
using Dratavo.Radium.InstallManagement;
using Newtonsoft.Json;

namespace Dratavo.Radium.Minecraft
{
	[Obfuscation(ApplyToMembers = true)]
	public class MinecraftModpackManifestModloader
	{
		[JsonProperty(PropertyName = "id")]
		public string ID { get; set; }

		[JsonProperty(PropertyName = "primary")]
		public bool? Primary { get; set; }
	}
}
