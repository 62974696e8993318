/*
 * JSON shape of the client environment overrides in this game's settings config: a
 * "clientEnvironments" array whose entries become ClientEnvironment objects.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Dratavo.Games.Wow.Versions
{
	internal class ClientEnvironmentOverride
	{
		internal class ClientEnvironments
		{
			[JsonProperty("clientEnvironments")]
			public List<ClientEnvironmentOverride> ClientEnvironmentsOverrides;
		}

		[JsonProperty("name")]
		public string Name { get; private set; }

		[JsonProperty("friendlyName")]
		public string FriendlyName { get; private set; }

		[JsonProperty("path")]
		public string Path { get; private set; }

		[JsonProperty("branch")]
		public string Branch { get; private set; }

		/// <summary>
		/// Newtonsoft reads an enum from its name or its number. Unknown is rejected later.
		/// </summary>
		[JsonProperty("flavorType")]
		public FlavorType FlavorType { get; private set; }
	}
}
