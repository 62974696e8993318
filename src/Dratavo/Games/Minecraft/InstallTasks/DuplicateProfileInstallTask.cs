/*
 * Duplicates a Minecraft instance by copying its folder into a new sibling folder and writing a
 * settings file that carries the new name. OnRunAsync first skips the work when the instance sits
 * at the configured instance root. Otherwise it builds the destination from the sanitized name and
 * copies every file except minecraftinstance.json. CreateInstanceSettingsFile then rebuilds that
 * file from the source copy. OnCompletedAsync publishes a completion event for the source instance
 * and refreshes the instance service.
 */
using Dratavo.FenlaLia.Localization;
using Dratavo.Domain.Games;
using Dratavo.Domain.IO;
using Dratavo.Domain.Modpacks;
using Dratavo.Domain.Operation;
using Dratavo.Domain.Projects.Operation;
using Dratavo.Games.Minecraft.DesktopService;
using Dratavo.Games.Minecraft.DesktopService.Models;
using Dratavo.Logging;
using Dratavo.Model.Mapping;
using Dratavo.Radium.InstallManagement;
using Dratavo.Radium.Utilities;
using Dratavo.Common.Extensions;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Dratavo.Common.IO;
using Newtonsoft.Json;
using L = Dratavo.FenlaLia.Localization.Dratavo_Radium_Localization_L;

namespace Dratavo.Games.Minecraft.InstallTasks
{
    public class DuplicateProfileInstallTask : BaseInstallTask
    {
        /// <summary>
        /// Takes only the instance and the new name, the two values the first constructor receives
        /// besides its services.
        /// </summary>
        public delegate DuplicateProfileInstallTask Factory(MinecraftGameInstance instance, string name);

        public DuplicateProfileInstallTask(
            MinecraftGameInstance instance,
            string name,
            IPathExService pathExService,
            IModelMapper modelMapper,
            IMinecraftInstanceService minecraftInstanceService,
            IModpackNameSanitizer modpackNameSanitizer) : base(null)
        {
            _instance = instance;
            _pathExService = pathExService;
            _name = name;
            _modelMapper = modelMapper;
            _minecraftInstanceService = minecraftInstanceService;
            _modpackNameSanitizer = modpackNameSanitizer;
            // Links the source instance to this task's token, so the instance exposes the progress
            // of its own duplication.
            _instance.InstallToken = Token;

            Token.StatusTitle = L.Minecraft_Addon_Copying;
        }

        public DuplicateProfileInstallTask(IInstallTask rootTask, MinecraftGameInstance instance)
            : base(rootTask)
        {
            _instance = instance;
        }

        protected override async Task<object> OnRunAsync()
        {
            // An instance whose install path is the instance root itself is returned untouched,
            // with no folder created or copied.
            if (_instance.InstallPath.Equals(ElectronSettingsManager.Instance.GetSetting(s => s.MinecraftSettings.InstanceRoot), StringComparison.InvariantCultureIgnoreCase))
            {
                return _instance;
            }

            SetStatus(L.Minecraft_InstallTask_Step_Duplicating, L.Minecraft_InstallTask_Step_Duplicating);

            Logger.Info($"Cloning all files from Minecraft instance at: {_instance.InstallDirectory.FullName}");
            var instanceSrcDir = _instance.InstallDirectory;
            var instanceDestDir = GetDestinationPath();

            // The settings file is left out of the copy because CreateInstanceSettingsFile writes
            // a renamed version into the destination afterwards.
            await CopyFolderAsync(instanceSrcDir, new DirectoryInfo(instanceDestDir), null, false, false, true, null, new List<string> { "minecraftinstance.json" });

            CreateInstanceSettingsFile(instanceDestDir);

            return _instance;
        }

        private void CreateInstanceSettingsFile(string dest)
        {
            var sourceSettingsFile = new FileInfo(Path.Combine(_instance.InstallDirectory.FullName, "minecraftinstance.json"));

            if (!sourceSettingsFile.Exists)
            {
                throw new Exception("Unable to duplicate instance settings file. instance settings file not exists.");
            }

            Logger.Info($"Attempting to read existing instance at {sourceSettingsFile.FullName}");

            // Reads through Retry.Do with a one-second interval and a count of 3, rather than with
            // a single read.
            var content = Retry.Do(() => FileEx.ReadAllText(sourceSettingsFile.FullName), TimeSpan.FromSeconds(1), "CloneProfileInstallTask.CreateInstanceSettingsFile -> FileEx.ReadAllText", 3);

            var jsonDeserialized = JsonConvert.DeserializeObject<MinecraftGameInstanceLocalDatabaseModel>(content);

            // The JSON goes through the domain type so that InitAfterLoadFromDisk runs before
            // renaming. Only Name is set explicitly; every other field comes from the mapper's
            // round trip back to the database model.
            var sourceLocalDatabaseInstance = _modelMapper.Map<MinecraftGameInstance>(jsonDeserialized);
            if (sourceLocalDatabaseInstance == null)
            {
                throw new Exception("Unable to serialize MinecraftGameInstance from sourceLocalDatabaseInstance. Serialized value is null.");
            }

            sourceLocalDatabaseInstance.InitAfterLoadFromDisk();

            sourceLocalDatabaseInstance.Name = _name;
            var instanceSettingsJson = JsonConvert.SerializeObject(_modelMapper.Map<MinecraftGameInstanceLocalDatabaseModel>(sourceLocalDatabaseInstance),
                Formatting.None);

            if (instanceSettingsJson.IsNullOrEmpty())
            {
                throw new Exception("Unable to serialize duplicate instance settings file. Serialized value is null.");
            }

            var instanceSettingsFileDestOutput = Path.Combine(dest, "minecraftinstance.json");

            Logger.Info($"Creating instance settings file at: {instanceSettingsFileDestOutput}");
            // Overwrites any file already at this path, with no retry, unlike the read above.
            File.WriteAllText(instanceSettingsFileDestOutput, instanceSettingsJson);
            return;
        }

        protected override Task OnCompletedAsync(InstallTaskCompletedEventArgs args)
        {
            if (_instance == null)
            {
                return Task.CompletedTask;
            }

            // The event reports the source instance's Guid and object. The exception message falls
            // back to an empty string when the task ended without an exception.
            MinecraftPubSub.RaiseMinecraftInstanceTaskCompleted(this,
                new MinecraftInstanceTaskCompletedEventArgs(args.Reason, args.Exception?.Message ?? string.Empty, _instance.Guid.ToString(), _instance,
                    default(OperationErrorReason), nameof(DuplicateProfileInstallTask)));

            _minecraftInstanceService?.Refresh();

            return Task.CompletedTask;
        }

        private string GetDestinationPath()
        {
            var rootInstanceDir = _instance.InstallDirectory;

            // Parent is null when the install directory is unset or is a drive root. There would
            // then be no folder to hold the sibling copy.
            if (rootInstanceDir?.Parent == null)
            {
                throw new InvalidOperationException("Unable to duplicate profile. Missing source profile install dir");
            }

            var safeName = _modpackNameSanitizer.Sanitize(GameId.Minecraft, _name);
            // The copy goes beside the source folder, for example under the same parent as the
            // original, named from the sanitized name. A null result means no usable folder path
            // was found.
            var instanceRootPath = _pathExService.GetAvailableFolderPath(rootInstanceDir?.Parent.FullName, safeName);
            if (instanceRootPath == null)
            {
                throw new InvalidOperationException("Invalid instance folder name", new IOException());
            }

            return instanceRootPath;
        }

        private readonly IPathExService _pathExService;
        private readonly IModelMapper _modelMapper;
        private readonly IMinecraftInstanceService _minecraftInstanceService;

        private readonly IModpackNameSanitizer _modpackNameSanitizer;

        /// <summary>
        /// The instance being copied, and also the task's result; the copy is never loaded as an
        /// instance object here.
        /// </summary>
        private readonly MinecraftGameInstance _instance;
        /// <summary>
        /// Becomes both the copy's display name and, once sanitized, the basis of its folder name.
        /// </summary>
        private readonly string _name;
    }
}
