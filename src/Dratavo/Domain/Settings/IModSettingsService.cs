using Dratavo.Domain.Projects.Files;

namespace Dratavo.Domain.Settings
{
    /// <summary>
    /// Service to manage <see cref="ModSettings"/>
    /// </summary>
    public interface IModSettingsService
    {
        /// <summary>
        /// Stores the given mod settings.
        /// </summary>
        void Update(ModSettings modSettings);

        /// <summary>
        /// Returns the path where the app keeps its content.
        /// </summary>
        string GetAppContentPath();
    }
}
