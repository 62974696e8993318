/*
 * Pairs an account key with a profile key to mark the chosen user in the newer profiles root.
 */
using Newtonsoft.Json;
using System.Reflection;

namespace Dratavo.Radium.Minecraft.Models
{
	[Obfuscation(ApplyToMembers = true)]
	public class SelectedUser
	{
		[JsonProperty(PropertyName = "account")]
		public string Account { get; set; }
		[JsonProperty(PropertyName = "profile")]
		public string Profile { get; set; }
	}
}
