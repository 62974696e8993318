/*
 * Describes a requested change to a game instance's properties, serialized with Newtonsoft.Json
 * under camel-case keys. Every setting is nullable, so an unset value can be told apart from
 * false, zero or an empty path.
 */
using Dratavo.Domain.Mods.Files;
using Dratavo.Radium.DesktopService.Features.Mods.Contracts.Common;
using Newtonsoft.Json;

namespace Dratavo.Radium.DesktopService.Features.Mods.Contracts
{
	public class GameInstancePropertiesChange : BaseGameInstanceRequest<GameInstancePropertiesChange>, IGameInstanceRequestId
	{
		/// <summary>
		/// With NullValueHandling.Ignore, a null here is left out of the JSON when writing and is
		/// skipped when reading. The nullable members below have no such setting, so they are
		/// written as explicit nulls.
		/// </summary>
		[JsonProperty("gameInstanceGuid", NullValueHandling = NullValueHandling.Ignore)]
		public string GameInstanceGuid { get; set; }

		[JsonProperty("name", NullValueHandling = NullValueHandling.Ignore)]
		public string Name { get; set; }

		[JsonProperty("path", NullValueHandling = NullValueHandling.Ignore)]
		public string Path { get; set; }

		[JsonProperty("isEnabled")]
		public bool? IsEnabled { get; set; }

		[JsonProperty("preferredReleaseType")]
		public ProjectFileReleaseType? PreferredReleaseType { get; set; }

		[JsonProperty("gameVersionTypeId")]
		public int? GameVersionTypeId { get; set; }

		[JsonProperty("shouldInstallSeparately")]
		public bool? ShouldInstallSeparately { get; set; }

		[JsonProperty("shouldDeleteLibraries")]
		public bool? ShouldDeleteLibraries { get; set; }

		[JsonProperty("shouldDeleteSavedVariables")]
		public bool? ShouldDeleteSavedVariables { get; set; }

		[JsonProperty("shouldAutoInstallUpdates")]
		public bool? ShouldAutoInstallUpdates { get; set; }

		[JsonProperty("moddingFolderPath")]
		public string ModdingFolderPath { get; set; }
	}
}
