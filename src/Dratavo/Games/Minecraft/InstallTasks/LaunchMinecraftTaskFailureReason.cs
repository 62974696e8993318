/*
 * Lists the reasons a launch task can fail, numbered 0 to 11 with no gaps. Value 0 is
 * CannotVerifyMinecraftVersion, which is therefore default(LaunchMinecraftTaskFailureReason), and
 * the members after Other continue upward from 8.
 */
namespace Dratavo.Games.Minecraft.InstallTasks
{
    public enum LaunchMinecraftTaskFailureReason
    {
        CannotVerifyMinecraftVersion = 0,
        CannotParseJavaArgs = 1,
        CannotModifyJar = 2,
        CannotInjectProfile = 3,
        CannotFindGameProcess = 4,
        ProfileSerializationError = 5,
        JavaNotInstalled = 6,
        FileAccessDenied = 7,
        Other = 8,
        // Reasons that Dratavo.AppService MinecraftAppService turns into operation error reasons.
        JavaTooLargeFor32Bit = 9,
        PlatformIncompatible = 10,
        CloudStorageEnvironment = 11,
    }
}
