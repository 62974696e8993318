/*
 * Checks a Minecraft root folder for a valid launcher installation.
 */
namespace Dratavo.Domain.Minecraft.Launcher
{
	public interface IMCLauncherInstallationValidator
	{
		bool Validate(string minecraftRoot);
	}
}
