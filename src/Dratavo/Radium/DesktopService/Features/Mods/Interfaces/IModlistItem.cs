namespace Dratavo.Radium.DesktopService.Features.Mods.Interfaces
{
    /// <summary>
    /// Represents a single item in the modlist.
    /// </summary>
    public interface IModlistItem
    {
        /// <summary>
        /// Name represents the displaying name of the mod.
        /// </summary>
        string Name { get; }

        /// <summary>
        /// PrimaryAuthor is the name of the first author on the list
        /// </summary>
        string PrimaryAuthor { get; }

        /// <summary>
        /// The name of the file as currently installed, this may be null.
        /// </summary>
        string FileName { get; }

        /// <summary>
        /// Indicates if the modlist item is currently enabled or not for the game instance.
        /// </summary>
        bool IsEnabled { get; }
    }
}
