/*
 * Installs the game version for a Minecraft instance and then its mod loader, each as a child task
 * of this one. OnRunAsync binds the instance to this task's token, applies the chosen loader and
 * clears a stale version jar when needed. It then runs the base install from
 * MinecraftInstallTaskFactory, runs the loader installer from ModLoaderRepository if a loader is
 * set, and saves the instance with retries.
 */
using Dratavo.Radium.InstallManagement;
using Dratavo.Games.Minecraft.DesktopService;
using Dratavo.Games.Minecraft.Installers;
using Dratavo.Games.Minecraft;
using Dratavo.FenlaLia.Localization;
using Dratavo.Domain.Minecraft.ModLoader;
using Dratavo.Domain.Projects.Operation;
using System;
using System.IO;
using System.Threading.Tasks;
using Dratavo.Common.Retry.Strategy;
using Dratavo.Radium.Utilities;
using Dratavo.Radium.InstallManagement;
using Dratavo.Games.Minecraft.ModLoader;
using Dratavo.Games.Minecraft.DesktopService.Extensions;
using Dratavo.Logging;
using Dratavo.Common.Extensions;
using Dratavo.Games.Minecraft.Models;
using Dratavo.FenlaLia.Localization;
using Dratavo.Games.Minecraft.DesktopService;
using Dratavo.Common.Extensions;
using Dratavo.Common.IO;
using Dratavo.Games.Minecraft.Models;
using System.IO;
using Dratavo.Common.Extensions;
using Dratavo.Domain.Operation;
using Dratavo.Radium.InstallManagement;
using Dratavo.Games.Core;
using Dratavo.Domain;
using Dratavo.Common.IO;
using Dratavo.Common.Extensions;
using Dratavo.Common.Base;
using Dratavo.Games.Minecraft.Events;
using Dratavo.Common.Retry.Strategy;
using Dratavo.Domain.Operation;
using Dratavo.Common.Base;
using System.IO;
using Dratavo.Common.IO;
using Dratavo.Common.Extensions;
using Dratavo.Radium.InstallManagement;
using Dratavo.Games.Minecraft.Models;
using Dratavo.Domain.Minecraft.ModLoader;
using Dratavo.Radium.Utilities;
using Dratavo.Common.Extensions;
namespace Dratavo.Games.Minecraft.InstallTasks
{
    public class MinecraftVersionInstallTask : BaseInstallTask
    {
        private readonly MinecraftGameInstance _instance;
        private readonly MinecraftModLoaderVersion _modLoader;

        /// <summary>
        /// Sets the instance's GameVersion immediately and installs the given loader, which may be
        /// null.
        /// </summary>
        public MinecraftVersionInstallTask(IInstallTask rootTask, MinecraftGameInstance instance, string minecraftVersionName, MinecraftModLoaderVersion modLoader) : base(rootTask)
        {
            _instance = instance;
            _instance.GameVersion = minecraftVersionName;
            _modLoader = modLoader;
        }

        /// <summary>
        /// Keeps the instance's current version and BaseModLoader; the repair task uses this form.
        /// </summary>
        public MinecraftVersionInstallTask(IInstallTask rootTask, MinecraftGameInstance instance) : base(rootTask)
        {
            _instance = instance;
            _modLoader = _instance.BaseModLoader;
        }

        protected override async Task<object> OnRunAsync()
        {
            _instance.InstallToken = Token;
            _instance.ChangeModLoader(_modLoader);

            // For jar-install versions, a version jar that has no original copy beside it is
            // deleted before the install runs.
            if (_instance.IsJarInstallVersion && !File.Exists(_instance.MinecraftVersionJarOriginal) && File.Exists(_instance.MinecraftVersionJar))
            {
                File.Delete(_instance.MinecraftVersionJar);
            }

            var minecraftInstallTask = MinecraftInstallTaskFactory.Instance.CreateMinecraftInstallTask(this, _instance);
            await RunChildAsync(minecraftInstallTask);
            // Checked after ChangeModLoader, so a null loader skips the installer step.
            if (_instance.BaseModLoader != null)
            {
                Logger.Info($"Installing {_instance.BaseModLoader.Type} mod loader {_instance.BaseModLoader.Name}.");
                var installer = ModLoaderRepository.Instance.GetInstaller(this, _instance.BaseModLoader, _instance);
                await RunChildAsync(installer);
            }

            SetStatus("Minecraft version check completed.", "Version check completed.");

            // The save is retried under SequentialStrategy(3, 2), and the final predicate tests
            // whether the exception is disk-full.
            Retry.Do(() =>
            {
                _instance.SaveToDisk();
            }, new SequentialStrategy(3, 2), nameof(MinecraftVersionInstallTask) + ".Run -> _instance.SaveToDisk", ex => global::Dratavo.Common.IO.Utility.IsExceptionIsDiskFull(ex));

            // The instance is the task's result object.
            return _instance;
        }
    }
}
