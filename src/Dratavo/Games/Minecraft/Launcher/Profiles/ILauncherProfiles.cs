namespace Dratavo.Games.Minecraft.Launcher.Profiles
{
    /// <summary>
    /// One of the launcher_profiles.json formats (1, 2 or 3); LauncherProfilesHelper reads the
    /// file into the format's class and goes by its runtime type.
    /// </summary>
    public interface ILauncherProfiles
    {
    }
}
