using Dratavo.Domain.Projects.Files;

namespace Dratavo.Domain.Projects
{
    /// <summary>
    /// A checker to determine if a project is already installed.
    /// </summary>
    public interface IInstalledProjectVerifier
    {
        /// <summary>
        /// True if this project file is already in the install folder, so it need not be installed
        /// again.
        /// </summary>
        bool IsProjectFileAlreadyInstalled(string installFolderPath, ProjectFile projectFile);
    }
}
