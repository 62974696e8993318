/*
 * Reuses the Forge v2 installer for NeoForge and changes only two decisions: jar location clearing
 * is always requested, and asynchronous mod loader installation is never requested. The Factory
 * delegate hides the inherited one and takes only the three per-install arguments. The container
 * is left to supply the queue, the file service and the download service.
 */
using Autofac;
using Dratavo.Domain.Minecraft.ModLoader;
using Dratavo.Domain.Platform;
using Dratavo.Radium.InstallManagement;
using Dratavo.Radium.Minecraft.ModLoader;

namespace Dratavo.Radium.Minecraft.Installers
{
    public class NeoForgeInstallerProvider : ForgeInstallerProvider_v2
    {
        public NeoForgeInstallerProvider(IForgeSerialExecutionQueue forgeSerialExecutionQueue, IFileSystemService fileService, IInstallTask rootInstallTask, MinecraftModLoaderVersion modLoader, MinecraftGameInstance instance, IFakeLuxorProjectDownloadService fakeLuxorProjectDownloadService) : base(forgeSerialExecutionQueue, fileService, rootInstallTask, modLoader, instance, fakeLuxorProjectDownloadService)
        {
        }
        
        public override bool ShouldClearJarLocation()
        {
            return true;
        }
        
        protected override bool ShouldInstallModLoaderAsync()
        {
            return false;
        }
        
        public new delegate NeoForgeInstallerProvider Factory(IInstallTask rootInstallTask, MinecraftModLoaderVersion modLoader, MinecraftGameInstance instance);
    }
}
