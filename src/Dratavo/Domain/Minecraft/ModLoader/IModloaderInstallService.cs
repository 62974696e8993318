/*
 * Installs the mod loader for an instance id.
 */
using System.Threading.Tasks;

namespace Dratavo.Domain.Minecraft.ModLoader
{
    public interface IModloaderInstallService
    {
        Task InstallModloaderAsync(string instanceId);
    }
}
