/*
 * Immutable pair of a file ID and an enabled flag; From builds one from a manifest resource,
 * treating a missing Required value as not enabled.
 */
using Dratavo.Radium.InstallManagement;
namespace Dratavo.Games.Minecraft.DesktopService.Models
{
	public readonly struct PackModState
	{
		public PackModState(int fileId, bool isEnabled)
		{
			FileId = fileId;
			IsEnabled = isEnabled;
		}

		public int FileId { get; }

		public bool IsEnabled { get; }

		public static PackModState From(ManifestResource resource) => new PackModState(
			resource.FileID, resource.Required.GetValueOrDefault(false));
	}
}
