/*
 * Describes exporting a Minecraft instance in two steps: fetch its selectable file tree by id,
 * then queue an export of the chosen items.
 */
using System.Threading.Tasks;
using Dratavo.Radium.Minecraft.DesktopService;
using Dratavo.Radium.Minecraft.DesktopService.Models;

namespace Dratavo.Radium.Minecraft.Export
{
    public interface IMinecraftExportService
    {
        void ExportInstance(string guid, ExportMinecraftInstanceRequest request);
        Task<MinecraftExportItemModel> GetExportTreeAsync(string minecraftGameInstanceId);
    }
}
