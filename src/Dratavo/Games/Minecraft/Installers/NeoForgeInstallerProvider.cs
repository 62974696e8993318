/*
 * Variant of ForgeInstallerProvider_v2 that reuses all of its install steps and dependencies. It
 * changes only three hooks: it asks for the jar location to be cleared, and it returns false from
 * both ShouldInstallModLoaderAsync and ShouldCreditLuxor.
 */
using Dratavo.Domain.IO;
using Dratavo.Domain.Minecraft.ModLoader;
using Dratavo.Games.Minecraft.InstallTasks;
using Dratavo.Games.Minecraft.Models.ModLoader.Forge;
using Dratavo.Games.Minecraft.ModLoader;
using Dratavo.Logging;
using Dratavo.Radium.InstallManagement;
using Newtonsoft.Json;

namespace Dratavo.Games.Minecraft.Installers {
    public class NeoForgeInstallerProvider : ForgeInstallerProvider_v2 {
        /// <summary>
        /// Factory delegate that takes only the three runtime values; the four service parameters
        /// of the constructor are not part of it and must be supplied by whatever builds the
        /// provider.
        /// </summary>
        public delegate NeoForgeInstallerProvider Factory(IInstallTask rootInstallTask, MinecraftModLoaderVersion modLoader, MinecraftGameInstance instance);

        /// <summary>
        /// Passes every argument straight to the base constructor and adds no state of its own.
        /// </summary>
        public NeoForgeInstallerProvider(IForgeSerialExecutionQueue forgeSerialExecutionQueue, 
                                          IFakeLuxorProjectDownloadService fakeLuxorProjectDownloadService,
                                          MinecraftJavaRuntimeInstallTask.Factory minecraftJavaRuntimeInstallTaskFactory,
                                          IFileDownloadService fileDownloadService,
                                          IInstallTask rootInstallTask, 
                                          MinecraftModLoaderVersion modLoader, 
                                          MinecraftGameInstance instance) : base(forgeSerialExecutionQueue, fakeLuxorProjectDownloadService, minecraftJavaRuntimeInstallTaskFactory, fileDownloadService, rootInstallTask, modLoader, instance) { }

        /// <summary>
        /// Returns true unconditionally, whereas ModloaderInstallerProvider's own version returns
        /// false.
        /// </summary>
        public override bool ShouldClearJarLocation() {
            return true;
        }

        /// <summary>
        /// This hook and ShouldCreditLuxor below return false unconditionally, whatever the base
        /// class does for them.
        /// </summary>
        protected override bool ShouldInstallModLoaderAsync()
        {
            return false;
        }

        protected override bool ShouldCreditLuxor() {
            return false;
        }
    }
}
