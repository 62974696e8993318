namespace Dratavo.Radium.Minecraft
{
    /// <summary>
    /// Handles the options file and its states for a given instance.
    /// </summary>
    public interface IModpackOptionsService
    {
        /// <summary>
        /// Creates an options file for the given game instance.
        /// </summary>
        /// <param name="instance">The game instance to fetch the game version from to create an options file.</param>
        void CreateOptionsFile(MinecraftGameInstance instance);
    }
}
