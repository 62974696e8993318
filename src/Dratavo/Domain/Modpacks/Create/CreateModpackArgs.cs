namespace Dratavo.Domain.Modpacks.Create
{
    using Dratavo.Domain.Games;
    using Dratavo.Domain.Projects;

    /// <summary>
    /// A class that describes the data required to create a new custom modpack.
    /// </summary>
    public class CreateModpackArgs
    {
        /// <summary>
        /// Gets the game id for which to create the instance.
        /// </summary>
        public int GameId { get; private set; }

        /// <summary>
        /// Gets the name of the instance to create.
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        /// Gets the author of the new instance.
        /// </summary>
        public string Author { get; private set; }

        /// <summary>
        /// Gets the game version type id.
        /// </summary>
        public int? GameVersionTypeId { get; private set; }

        /// <summary>
        /// Gets the version of the game intended for use with this custom
        /// modpack.
        /// </summary>
        public string GameVersion { get; private set; }

        /// <summary>
        /// Gets the string representation of the modloaders to install for this custom modpack.
        /// </summary>
        public string ModloaderVersionString { get; private set; }

        /// <summary>
        /// Gets the profile image path for the custom modpack.
        /// </summary>
        public string ProfileImagePath { get; private set; }

        /// <summary>
        /// Gets the list of projects to install alongside the custom modpack.
        /// </summary>
        public ProjectVersion[] ModsToInstall { get; private set; }

        /// <summary>
        /// Gets the install source for the custom modpack.
        /// </summary>
        public InstallSource InstallSource { get; private set; }

        /// <summary>
        /// Gets the groupId for the syncgroup wanting to be made.
        /// </summary>
        public string GroupId { get; private set; }
    }
}
