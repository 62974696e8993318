/*
 * Copies a Minecraft game instance's files into a new folder as an install task. Run attaches a
 * completion handler to the root task, then copies only when the instance path differs from the
 * configured instance root, and returns the same instance object. When the root task finishes, the
 * handler publishes the outcome for that instance and refreshes the instance manager.
 */
using Dratavo.FenlaLia.Localization;
using Dratavo.Logging;
using Dratavo.Radium.Addons;
using Dratavo.Radium.InstallManagement;
using Dratavo.Radium.Minecraft;
using Dratavo.Radium.Minecraft.DesktopService;
using Dratavo.Radium.Minecraft.DesktopService.Models;
using Dratavo.Radium.Utilities;
using System;
using System.IO;

namespace Dratavo.Radium.Minecraft.InstallTasks
{
    public class CloneProfileInstallTask : BaseInstallTask
    {
        private readonly MinecraftGameInstance _instance;

        /// <summary>
        /// Standalone form: handing Token to the instance before Run lets the instance cancel this
        /// task; the root-task form below sets neither the token nor the status title.
        /// </summary>
        public CloneProfileInstallTask(MinecraftGameInstance instance)
        {
            _instance = instance;

            // Set this up here so the instance can cancel it if it wants to
            _instance.InstallToken = Token;

            Token.StatusTitle = L.Minecraft_Addon_Copying;
        }

        public CloneProfileInstallTask(IInstallTask rootTask, MinecraftGameInstance instance)
            : base(rootTask)
        {
            _instance = instance;
        }

        public override object Run()
        {
            // The handler hangs off the root task, so it reports the root task's completion reason
            // and exception.
            RootInstallTask.Completed += OnCompleted;
            // they did not set an install path and use the DefaultInstallDirectory
            // so we need to move our files
            if (!_instance.InstallPath.Equals(ElectronSettingsManager.Instance.GetSetting<string>((s) => s.MinecraftSettings.InstanceRoot), StringComparison.InvariantCultureIgnoreCase))
            {
                SetStatus(L.Minecraft_InstallTask_Step_Duplicating, L.Minecraft_InstallTask_Step_Duplicating);

                Logger.Info("Cloning all files from Minecraft instance at: " + _instance.InstallDirectory.FullName);
                var source = _instance.InstallDirectory;
                var destination = new DirectoryInfo(FolderUtility.NextAvailableFolderName(source.ToString()));

                // copy the game files
                CopyFolder(source, destination);
            }

            return _instance;
        }

        private void OnCompleted(InstallTaskCompletedEventArgs args)
        {
            if (_instance == null)
            {
                return;
            }

            // A null exception yields an empty message, and the event is tagged with this task's
            // name.
            MinecraftPubSub.RaiseMinecrafInstanceTaskCompleted(this, new MinecraftInstanceTaskCompletedEventArgs(reason: args.Reason, message: args.Exception != null ? args.Exception.Message : string.Empty, instanceId: _instance.Guid.ToString(), methodName: "CloneProfileInstallTask"));
            MinecraftInstanceManager.Instance.Refresh();
        }
    }
}
