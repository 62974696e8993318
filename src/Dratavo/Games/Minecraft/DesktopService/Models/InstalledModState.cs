/*
 * Immutable value pairing a project ID with the installed file ID, which may be null, and an
 * enabled flag.
 */
namespace Dratavo.Games.Minecraft.DesktopService.Models
{
	public readonly struct InstalledModState
	{
		public InstalledModState(int projectId, int? installedFileId, bool isEnabled)
		{
			ProjectId = projectId;
			InstalledFileId = installedFileId;
			IsEnabled = isEnabled;
		}

		public int ProjectId { get; }

		public int? InstalledFileId { get; }

		public bool IsEnabled { get; }
	}
}
