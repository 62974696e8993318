using Dratavo.Domain.Modpacks.Import;

namespace Dratavo.Radium.Modpacks.Import
{
    /// <summary>
    /// Provides methods for working with Modpacks, related to importing a Modpack.
    /// </summary>
    public interface IModpacksImportService
    {
        /// <summary>
        /// Gets the Modpack Zip info. 
        /// </summary>
        GetModpackZipInfoResult GetModpackZipInfo(string sourceZipPath);
    }
}
