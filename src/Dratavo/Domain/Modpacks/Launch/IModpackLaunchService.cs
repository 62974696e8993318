using Dratavo.Domain.Modpacks;

namespace Dratavo.Domain.Modpacks.Launch
{
    /// <summary>
    /// Launches an installed modpack instance.
    /// </summary>
    public interface IModpackLaunchService
    {
        /// <summary>
        /// Launches a modpack instance.
        /// </summary>
        /// <param name="modpackId">The id of the modpack instance to launch.</param>
        /// <returns>True if successfully launched.</returns>
        bool LaunchModpack(string modpackId);
    }
}
