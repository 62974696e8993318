/*
 * The two launcher kinds: Classic and MicrosoftStore.
 */
namespace Dratavo.Domain.Minecraft.Launcher
{
	public enum LauncherType
	{
		Classic,
		MicrosoftStore
	}
}
