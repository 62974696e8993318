using System;

namespace Dratavo.Domain.Modpacks
{
    /// <summary>
    /// Determines a modpack instance's properties
    /// </summary>
    public interface IModpackPropertiesService
    {
        /// <summary>
        /// Sets a modpack instance's profile options
        /// </summary>
        /// <param name="modpackId">The modpack instance id.</param>
        /// <param name="imagePath">The modpack instance profile image path.</param>
        /// <param name="modpackName">The modpack instance name.</param>
        void ChangeProfileOptions (string modpackId, string imagePath, string modpackName, string groupId, int? playedCount, System.DateTime? lastPlayed, bool? allowContentManagement);
    }
}
