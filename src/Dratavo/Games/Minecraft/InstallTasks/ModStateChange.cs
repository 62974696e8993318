/*
 * A read-only value pairing a project id with the enabled state to apply to that mod.
 */
namespace Dratavo.Games.Minecraft.InstallTasks
{
	public readonly struct ModStateChange
	{
		public ModStateChange(int projectId, bool isEnabled)
		{
			ProjectId = projectId;
			IsEnabled = isEnabled;
		}

		public int ProjectId { get; }
		public bool IsEnabled { get; }
	}
}
