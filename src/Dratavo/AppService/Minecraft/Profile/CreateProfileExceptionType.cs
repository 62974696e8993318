/*
 * Reason codes for profile errors; a member's name becomes an exception's reason string.
 */
namespace Dratavo.AppService.Minecraft.Profile
{
	public enum CreateProfileExceptionType
	{
		InvalidProfileName
	}
}
