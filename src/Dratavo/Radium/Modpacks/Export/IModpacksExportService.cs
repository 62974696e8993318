using Dratavo.Radium.Modpacks.Models;
using System.Threading.Tasks;

namespace Dratavo.Radium.Modpacks.Export
{
    /// <summary>
    /// Builds the selectable tree of a modpack's contents and writes a chosen selection to an
    /// archive.
    /// </summary>
    public interface IModpacksExportService
    {
        /// <summary>
        /// Maps resources to a <see cref="ExportModpackItemModel"/>.
        /// </summary>
        /// <returns>A <see cref="Task"/>.</returns>
        /// <param name="modpackInstanceId">The modpack instance identifier.</param>
        Task<ExportModpackItemModel> GetExportTreeAsync(string modpackInstanceId);

        /// <summary>
        /// Exports a modpack to a .zip file.
        /// </summary>
        /// <param name="guid">The modpack guid.</param>
        /// <param name="request">The <see cref="ExportModpackRequestModel"/> request model.</param>
        void ExportModpack(string guid, ExportModpackRequestModel request);
    }
}
