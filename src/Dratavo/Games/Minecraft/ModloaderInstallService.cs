/*
 * Installs the mod loader for a stored Minecraft game instance. It loads the instance by id, makes
 * sure its profile version and inherited version folders exist, then asks the shared
 * ModLoaderRepository for an installer matching the instance's base mod loader and awaits it.
 */
namespace Dratavo.Games.Minecraft
{
    using System;
    using System.IO;
    using System.Threading.Tasks;
    using Dratavo.Domain.Minecraft.ModLoader;
    using Dratavo.Logging;
    using Dratavo.Radium.Games.Instance;
    using Dratavo.Games.Minecraft.ModLoader;

    public class ModloaderInstallService : IModloaderInstallService
    {
        private readonly IGameInstanceRepository _gameInstanceRepository;
        public ModloaderInstallService(IGameInstanceRepository gameInstanceRepository)
        {
            _gameInstanceRepository = gameInstanceRepository;
        }

        public async Task InstallModloaderAsync(string instanceId)
        {
            MinecraftGameInstance instance = _gameInstanceRepository.Get<MinecraftGameInstance>(instanceId);
            DirectoryInfo inheritsFrom = new DirectoryInfo(instance.InheritedVersionPath);
            DirectoryInfo versionInfo = new DirectoryInfo(instance.ProfileVersionPath);

            // Both folders are created before the installer runs, so it starts with its version
            // folders in place.
            if (!versionInfo.Exists)
            {
                Logger.Info($"Creating version path: {instance.GameVersion}");
                versionInfo.Create();
            }

            if (!inheritsFrom.Exists)
            {
                Logger.Info($"Creating inheritsPath path: {instance.GameVersion}");
                inheritsFrom.Create();
            }

            ModLoaderRepository modLoaderRepository = ModLoaderRepository.Instance;
            // The installer is chosen from the instance's BaseModLoader, and the instance itself
            // is passed along; the first argument is null.
            Installers.ModloaderInstallerProvider modloaderInstallProcess = modLoaderRepository.GetInstaller(null, instance.BaseModLoader, instance);
            // Awaiting means this method completes only after RunImmediatelyAsync has finished.
            await modloaderInstallProcess.RunImmediatelyAsync();
        }
    }
}
