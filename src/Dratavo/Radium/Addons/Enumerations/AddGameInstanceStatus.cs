namespace Dratavo.Radium.Addons.Enumerations
{
    /// <summary>
    /// Represents the result codes of calling IGameInstanceService.AddGameInstance(…)
    /// </summary>
    public enum AddGameInstanceStatus
    {
        /// <summary>
        /// The directory was successfully added to the game instance database.
        /// </summary>
        Successful,

        /// <summary>
        /// The directory was not found.
        /// </summary>
        DirectoryNotFound,

        /// <summary>
        /// Not a valid game instance directory
        /// </summary>
        InvalidDirectory,

        /// <summary>
        /// Instance already exists in database. No need to add again.
        /// </summary>
        AlreadyExists
    }
}
