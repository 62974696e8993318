using Dratavo.Domain.Minecraft.ModLoader;
using Dratavo.Domain.Projects.Files;
using Dratavo.Server.Communication.Networking;

namespace Dratavo.Radium.DependencyManagement
{
    /// <summary>
    /// Class for storing the unique exceptions for how a dependency may need to be uninstalled for various applications.
    /// </summary>
    public class DependenciesDecisions
    {
        /// <summary>
        /// Checks whether a dependency should be kept when uninstalling, because it is the API of the instance's base mod loader.
        /// </summary>
        /// <param name="dep"></param>
        /// <param name="gameInstance"></param>
        /// <returns></returns>
        public static bool IgnoreUninstallDependency(ModFileDependency dep, IGameInstance gameInstance)
        {
            // A null dependency is never kept.
            if (dep == null)
                return false;

            if (IsContextualModloaderAPIDependency(dep, gameInstance))
                return true;

            return false;
        }

        static bool IsContextualModloaderAPIDependency(ModFileDependency dep, IGameInstance gameInstance)
        {
            // The addon id is kept only when the instance's base loader type matches, so the same
            // id is removed normally under any other loader or when there is no loader.
            if (gameInstance?.BaseModLoader?.Type == ModLoaderType.Forge && dep.AddonId == 306612)
            {
                return true;
            }

            if (gameInstance?.BaseModLoader?.Type == ModLoaderType.Fabric && dep.AddonId == 634179)
            {
                return true;
            }

            return false;
        }
    }
}
