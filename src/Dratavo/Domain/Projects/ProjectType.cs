namespace Dratavo.Domain.Projects
{
    /// <summary>
    /// The type of project. A category of projects.
    /// </summary>
    public enum ProjectType
    {
        /// <summary>
        /// An add-on, mod, resource pack, etc.
        /// </summary>
        Mod,

        /// <summary>
        /// A modpack with multiple downloads or files to install.
        /// </summary>
        Modpack,
        /// <summary>
        /// A modpack with no mods that uses the plain game setup.
        /// </summary>
        VanillaModpack,
        /// <summary>
        /// Not known when the operation starts (Dratavo.AppService's game instance installs).
        /// </summary>
        Unknown
    }
}
