/*
 * Describes a requested change to one installed addon's settings within a game instance. The
 * nullable flags separate "not given" from false, and a factory builds it from JSON while letting
 * the caller set the addon id.
 */
using Dratavo.Domain.Mods.Files;
using Dratavo.Radium.DesktopService.Features.Mods.Contracts.Common;

namespace Dratavo.Radium.DesktopService.Features.Mods.Contracts
{
	public class UpdateInstalledAddonPropertiesChange : BaseGameInstanceRequest<UpdateInstalledAddonPropertiesChange>, IGameInstanceRequestId
	{
		public string GameInstanceGuid { get; set; }

		public int AddonId { get; set; }

		public bool? AlternateFile { get; set; }

		public bool? AutoInstallUpdates { get; set; }

		public bool? IsIgnored { get; set; }

		public ProjectFileReleaseType? ReleaseType { get; set; }

		/// <summary>
		/// Delegates to the base FromJson with the JSON and guid, then overwrites AddonId only when
		/// the caller passes something other than -1. For example, FromJson(json, guid, 42) yields
		/// AddonId 42, while the default -1 keeps whatever the base produced.
		/// </summary>
		public static UpdateInstalledAddonPropertiesChange FromJson(object json, string guid = "", int addonId = -1)
		{
			UpdateInstalledAddonPropertiesChange change = BaseGameInstanceRequest<UpdateInstalledAddonPropertiesChange>.FromJson(json, guid);
			if (addonId != -1)
			{
				change.AddonId = addonId;
			}
			return change;
		}
	}
}
