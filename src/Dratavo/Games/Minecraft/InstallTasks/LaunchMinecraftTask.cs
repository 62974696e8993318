/*
 * Launches a Minecraft instance through the Minecraft launcher after preparing its files, all
 * within one install task. OnRunAsync drives a fixed sequence: a legacy folder cleanup, version
 * validation when online, a check or kill of running game processes, Forge hotfixes, edits to the
 * instance's version.json, jar mod injection, writing the launcher profile, and finally starting
 * the launcher process. The preparation steps wrap their failures in InstallTaskFailedException
 * with a reason. OnCompletedAsync maps that reason to an OperationErrorReason and publishes it
 * through MinecraftPubSub. The launcher process is built either for the Microsoft Store protocol
 * or for the native executable, and a Store start that fails with file-not-found is retried on the
 * native executable.
 */
using ICSharpCode.SharpZipLib.Zip;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Diagnostics;
using System.Threading.Tasks;
using Dratavo.FenlaLia.Localization;
using Dratavo.Domain.Minecraft.Launcher;
using Dratavo.Domain.Minecraft.ModLoader;
using Dratavo.Domain.Projects.Operation;
using Dratavo.Games.Minecraft.DesktopService;
using Dratavo.Games.Minecraft.DesktopService.Models;
using Dratavo.Games.Minecraft.Launcher;
using Dratavo.Games.Minecraft.Launcher.Profiles;
using Dratavo.Games.Minecraft.Models;
using Dratavo.Radium.InstallManagement;
using Dratavo.Common;
using Dratavo.Common.Extensions;
using Dratavo.Common.IO;
using Dratavo.Domain.Settings.Minecraft;
using Dratavo.Games.Minecraft.ModLoader;
using Dratavo.Logging;
using Dratavo.Common.Sentry;
using Dratavo.Server.Communication.Networking;

namespace Dratavo.Games.Minecraft.InstallTasks
{
    public class LaunchMinecraftTask : BaseInstallTask
    {
        /// <summary>
        /// Lower bound on the time from the start of OnRunAsync to its return; OnRunAsync sleeps
        /// away whatever part of it the launch steps did not use.
        /// </summary>
        private const int MinimumLaunchSeconds = 2;

        private readonly ILogger _logger;
        private readonly ISentryService _sentryService;
        private readonly INetworkManager _networkManager;
        private readonly IMinecraftLauncherService _minecraftLauncherService;
        private readonly MinecraftGameInstance _minecraftInstance;
        private readonly bool _terminateRunningProcesses;
        private readonly string _javaInstallationPath;
        private readonly MinecraftLauncherVisibilityOption _launcherVisibility;
        private readonly LauncherProfilesHelper.Factory _launcherProfilesHelperFactory;
        private readonly LauncherType _requestedLauncherType;
        private readonly bool _showGameLog;
        private readonly int _resolutionHeight;
        private readonly int _resolutionWidth;
        private readonly string _additionalJavaArgs;
        /// <summary>
        /// Extra variables for the launcher's environment, taken from the launch command; this may
        /// be null or empty, and then nothing is applied.
        /// </summary>
        private readonly IReadOnlyDictionary<string, string> _environmentVariables;

        /// <summary>
        /// Creates the task from the per-launch values only: the root task, the instance and the
        /// launch command.
        /// </summary>
        public delegate LaunchMinecraftTask Factory(IInstallTask rootTask, MinecraftGameInstance minecraftInstance, LaunchModpackCommand launchModpackCommand);

        /// <summary>
        /// Copies every launch option out of the command into fields, so the command is read only
        /// here, and shows the configuring status until OnRunAsync replaces it.
        /// </summary>
        public LaunchMinecraftTask(
            ILogger logger,
            ISentryService sentryService,
            INetworkManager networkManager,
            IInstallTask rootTask,
            IMinecraftLauncherService minecraftLauncherService,
            LauncherProfilesHelper.Factory launcherProfilesHelperFactory,
            MinecraftGameInstance minecraftInstance,
            LaunchModpackCommand launchModpackCommand) : base(rootTask)
        {
            this._logger = logger;
            this._sentryService = sentryService;
            this._networkManager = networkManager;
            this._minecraftInstance = minecraftInstance;
            this._minecraftLauncherService = minecraftLauncherService;
            this._launcherProfilesHelperFactory = launcherProfilesHelperFactory;
            this._terminateRunningProcesses = launchModpackCommand.TerminateRunningProcesses;
            this._javaInstallationPath = launchModpackCommand.JavaInstallationPath;
            this._launcherVisibility = launchModpackCommand.LauncherVisibility;
            this._requestedLauncherType = launchModpackCommand.LauncherType;
            this._showGameLog = launchModpackCommand.ShowGameLog;
            this._resolutionHeight = launchModpackCommand.ResolutionHeight;
            this._resolutionWidth = launchModpackCommand.ResolutionWidth;
            this._additionalJavaArgs = launchModpackCommand.AdditionalJavaArgs;
            this._environmentVariables = launchModpackCommand.EnvironmentVariables;
            SetStatus(Dratavo_Radium_Localization_L.Minecraft_InstallTask_Step_ConfiguringInstance, "Configuring profile...");
        }

        protected override async Task<object> OnRunAsync()
        {
            // Marks the task active for the launching spinner until the launcher has been started.
            Token.IsActive = true;

            // Timing starts here so the minimum launch duration covers every preparation step, not
            // only the process start.
            var sw = Stopwatch.StartNew();

            _logger.Info("Validate required Minecraft version prior to launch");

            StatusTitle = Dratavo_Radium_Localization_L.Minecraft_InstallTask_Step_LaunchingGame;

            // Runs before validation, so a removed legacy version folder is already gone when
            // MinecraftVersionInstallTask checks the version.
            await DoLegacyRepairCheckAsync();

            // When offline, validation is skipped entirely and the launch continues with whatever
            // files are on disk.
            if (_networkManager.IsOffline)
            {
                _logger.Info("Skipping Minecraft version validation due to offline state");
            }
            else
            {
                SetStatus(Dratavo_Radium_Localization_L.Minecraft_InstallTask_Step_ValidatingMinecraftVersion, "Validating version...");
                await DoValidateMinecraftVersionAsync();
            }

            // CheckCancellation calls sit between the steps, so a cancel stops the task before the
            // next step starts.
            CheckCancellation();

            _logger.Info("Launching Minecraft instance: " + _minecraftInstance.Name);

            // Runs before any file is changed, so a refusal because a game process is already
            // running leaves the instance untouched.
            DoCheckRunningProcesses();

            SetStatus(Dratavo_Radium_Localization_L.Minecraft_InstallTask_Step_ApplyingPatches, Dratavo_Radium_Localization_L.Minecraft_InstallTask_Step_ApplyingPatches);
            await DoPrelaunchPatchesAsync();

            CheckCancellation();
            // Both steps edit the instance's version.json, and each loads and saves the file on
            // its own, so DoJarLocation sees the asset change.
            DoAssetIndex();
            DoJarLocation();

            CheckCancellation();
            SetStatus(Dratavo_Radium_Localization_L.Minecraft_InstallTask_Step_ModInjection, Dratavo_Radium_Localization_L.Minecraft_InstallTask_Step_ModInjection);
            // Rebuilds the version jar from its backup and adds the jar mods, after the
            // version.json edits and before the profile is written.
            DoJarmodInjection();

            CheckCancellation();
            SetStatus(Dratavo_Radium_Localization_L.Minecraft_InstallTask_Step_WritingLaunchProfile, Dratavo_Radium_Localization_L.Minecraft_InstallTask_Step_WritingLaunchProfile);
            // Writes the launcher profile with the resolution, Java path, extra arguments, log and
            // visibility options taken from the command.
            InsertProfileForLaunch();

            // Give the filesystem a moment to settle so the profile is on disk before launching.
            System.Threading.Thread.Sleep(100);

            SetStatus(Dratavo_Radium_Localization_L.Minecraft_InstallTask_Step_LaunchingGame, Dratavo_Radium_Localization_L.Minecraft_InstallTask_Step_LaunchingGame);

            CheckCancellation();
            // LaunchGame also records the last-played time and play count before it starts the
            // process.
            LaunchGame();

            // Hide the launching spinner
            Token.IsActive = false;

            // If this runs too fast windows "loses track of time" and the launcher opens maximized.
            var remainingMilliseconds = MinimumLaunchSeconds * 1000 - sw.ElapsedMilliseconds;
            // Example: if the steps took 500 ms, remainingMilliseconds is 2000 - 500 = 1500 and
            // the thread sleeps 1.5 s; if they took more than 2 s, nothing sleeps.
            if (remainingMilliseconds > 0)
            {
                System.Threading.Thread.Sleep((int)remainingMilliseconds);
            }

            // This is checked only after the launcher has started; when CmdHelper reports a cmd
            // autorun, the task fails with MinecraftErrorCmdHookDetected even though the start
            // call succeeded.
            if (CmdHelper.IsCmdAutorun())
            {
                throw new InstallTaskFailedException(new Exception(), OperationErrorReason.MinecraftErrorCmdHookDetected, "CMD hook detected when launching Minecraft");
            }

            // The task has no result value on success.
            return null;
        }

        /// <summary>
        /// Publishes one completion event for this instance for each of the Successful, Error and
        /// Cancelled outcomes, and clears the instance's install token on error and cancel; any
        /// other reason publishes nothing.
        /// </summary>
        protected override Task OnCompletedAsync(InstallTaskCompletedEventArgs args)
        {
            if (args.Reason == OperationCompletionReason.Successful)
            {
                MinecraftPubSub.RaiseMinecraftInstanceTaskCompleted(this, new MinecraftInstanceTaskCompletedEventArgs(args.Reason, null, _minecraftInstance.Guid.ToString(), _minecraftInstance, OperationErrorReason.NoError, "LaunchMinecraftTask"));
            }

            if (args.Reason == OperationCompletionReason.Error)
            {
                // Falls back to a generic message when the failure carried no exception.
                var message = args.Exception != null ? args.Exception.Message : "Profile launch failed.";
                _minecraftInstance.InstallToken.IsActive = false;
                // The reason starts as args.Result when that is already an OperationErrorReason,
                // otherwise GameProcessNotFound; a LaunchMinecraftTaskFailureReason result
                // overrides it through ConvertLaunchTaskError.
                var failReason = GetDefaultCompletedError(args);
                if (args.Result is LaunchMinecraftTaskFailureReason)
                {
                    failReason = ConvertLaunchTaskError((LaunchMinecraftTaskFailureReason)args.Result);
                }
                MinecraftPubSub.RaiseMinecraftInstanceTaskCompleted(this, new MinecraftInstanceTaskCompletedEventArgs(args.Reason, message, _minecraftInstance.Guid.ToString(), _minecraftInstance, failReason, "LaunchMinecraftTask"));
            }
            else if (args.Reason == OperationCompletionReason.Cancelled)
            {
                _minecraftInstance.InstallToken.IsActive = false;
                MinecraftPubSub.RaiseMinecraftInstanceTaskCompleted(this, new MinecraftInstanceTaskCompletedEventArgs(args.Reason, null, _minecraftInstance.Guid.ToString(), _minecraftInstance, OperationErrorReason.NoError, "LaunchMinecraftTask"));
            }
            return Task.CompletedTask;
        }

        /// <summary>
        /// With TerminateRunningProcesses set, existing game processes are killed and the launch
        /// continues; otherwise any running one fails the task with GameProcessAlreadyRunning
        /// instead of starting a second copy.
        /// </summary>
        private void DoCheckRunningProcesses()
        {
            if (_terminateRunningProcesses)
            {
                LauncherHelper.KillAllRunningProcesses();
            }
            else if (LauncherHelper.AreProcessesRunning())
            {
                throw new InstallTaskFailedException(new Exception(), OperationErrorReason.MinecraftErrorGameProcessAlreadyRunning, "One or more Minecraft processes are already running");
            }
        }

        /// <summary>
        /// HRESULT for "Unspecified error" (E_FAIL). Occurs when Minecraft Launcher crashes during initialization.
        /// </summary>
        private static int E_FAIL = -2147467259;

        /// <summary>
        /// Win32 error code for "File not found". Returned when the process/launcher executable does not exist.
        /// </summary>
        private static int ERROR_FILE_NOT_FOUND = 2;

        /// <summary>
        /// Resolves the launcher type, builds its process, records the play statistics and starts
        /// the launcher; failures to start are mapped to OperationErrorReason values by exception
        /// type.
        /// </summary>
        private void LaunchGame()
        {
            // The service decides the effective launcher type from the requested one;
            // GetLauncherProcess then treats anything other than MicrosoftStore as native.
            var launcherType = _minecraftLauncherService.GetLauncherType(_requestedLauncherType);
            var proc = GetLauncherProcess(launcherType);

            // The Microsoft Store launcher is started through the shell, so it can't be given the environment.
            if (!TryApplyUserEnvironment(proc, _environmentVariables))
            {
                // This is reached only when the dictionary is non-null and non-empty, because
                // TryApplyUserEnvironment returns true for null or empty input, so reading Count
                // here cannot fail on null.
                _logger.Warn(
                    $"Skipped {_environmentVariables.Count} environment variables: " +
                    "the Microsoft Store launcher can't receive them");
            }

            _logger.Info($"Process start '{proc.StartInfo.FileName}' args determined: {proc.StartInfo.Arguments}");

            // The statistics are saved to disk before the start attempt, so they are recorded even
            // when the start below fails.
            _minecraftInstance.ChangeLastPlayed(DateTime.UtcNow);
            _minecraftInstance.ChangePlayedCount(_minecraftInstance.PlayedCount + 1);
            _minecraftInstance.SaveToDisk();

            _logger.Info("Starting Process...");

            try
            {
                proc.Start();
            }
            catch (IOException e)
            {
                // File-system errors keep their own message and get the IOException reason.
                throw new InstallTaskFailedException(e, OperationErrorReason.IOException, e.Message);
            }
            // Minecraft Launcher for Windows Store crashes on initialization
            catch (Win32Exception ex) when (IsWindowsFileNotFoundException(ex))
            {
                // The retry starts the native launcher executable directly, with the user
                // environment applied; if that start throws too, the original Store error is
                // reported with reason General. The return skips the later catches, but the
                // finally block still runs.
                try
                {
                    // Retry with native launcher
                    proc = BuildLauncherProcess(false);
                    TryApplyUserEnvironment(proc, _environmentVariables);
                    proc.Start();
                    return;
                }
                catch
                {
                    // Throw the original error
                    throw new InstallTaskFailedException(ex, OperationErrorReason.General, ex.Message);
                }
            }
            catch (Exception e)
            {
                // Any other start failure, including a Win32 error that is not file-not-found, is
                // reported as the game process not being found.
                throw new InstallTaskFailedException(e, OperationErrorReason.MinecraftErrorGameProcessNotFound, e.Message);
            }
            finally
            {
                // Dispose releases only the Process object's resources; a launcher that has
                // already started keeps running.
                proc.Dispose();
            }
        }

        /// <summary>
        /// MicrosoftStore uses the shell protocol launch; Classic and every other value use the
        /// native executable with the Java option variables removed.
        /// </summary>
        public static Process GetLauncherProcess(LauncherType launcherType)
        {
            switch (launcherType)
            {
                case LauncherType.MicrosoftStore:
                    return BuildLauncherProcess_MicrosoftStore();

                case LauncherType.Classic:
                default:
                    return BuildLauncherProcess_Native();
            }
        }

        /// <summary>
        /// Native launch with the three Java option variables removed from the inherited
        /// environment, so they are not passed on from this process's environment.
        /// </summary>
        private static Process BuildLauncherProcess_Native()
        {
            var proc = BuildLauncherProcess();
            DoRemoveJavaEnvironment(ref proc);
            return proc;
        }

        /// <summary>
        /// Builds the process used to start the Minecraft launcher executable directly.
        /// </summary>
        /// <param name="useCmd">Starts the launcher through cmd.exe instead.</param>
        /// <returns></returns>
        private static Process BuildLauncherProcess(bool useCmd = false)
        {
            // Settings are read on every call, so a changed install root applies to the next
            // launch; the install root serves as the working directory, the --workDir value and
            // the folder holding minecraft-launcher.
            var minecraftSettings = ElectronSettingsManager.Instance.GetSetting(s => s.MinecraftSettings, null as MinecraftSettings);
            var installRoot = minecraftSettings.InstallRoot;
            var workDir = installRoot;

            var launcherSubdir = "minecraft-launcher";
            var launcherPath = Path.Combine(workDir, launcherSubdir);

            // Example: with install root R, the direct form runs R\minecraft-launcher with
            // --workDir "R"; the cmd form runs cmd.exe with /s /c " "R\minecraft-launcher"
            // --workDir "R" ", where /s makes cmd drop the outer quotes so the quoted path and
            // arguments survive.
            var fileName = useCmd ? "cmd.exe" : launcherPath;
            var args = useCmd ? $"/s /c \" \"{launcherPath}\" --workDir \"{workDir}\" \"" : $"--workDir \"{workDir}\"";
            // Output is not redirected, and no console window is created for the launcher.
            return new Process()
            {
                StartInfo = new ProcessStartInfo
                {
                    FileName = fileName,
                    Arguments = args,
                    WorkingDirectory = minecraftSettings.InstallRoot,
                    UseShellExecute = false,
                    RedirectStandardOutput = false,
                    RedirectStandardError = false,
                    RedirectStandardInput = false,
                    CreateNoWindow = true
                }
            };
        }

        /// <summary>
        /// Starts the Store launcher by handing a protocol URI to the shell, with the work
        /// directory carried inside the URI as --workDir="R"; because UseShellExecute is true, no
        /// environment can be set on this process.
        /// </summary>
        private static Process BuildLauncherProcess_MicrosoftStore()
        {
            var minecraftSettings = ElectronSettingsManager.Instance.GetSetting(s => s.MinecraftSettings, null as MinecraftSettings);
            var installRoot = minecraftSettings.InstallRoot;
            var workDir = installRoot;
            var launcherUri = $"{LauncherHelper.kMicrosoftMCLauncherProtocol}: --workDir=\"{workDir}\"";

            var launcherSubdir = "minecraft-launcher";
            var launcherPath = Path.Combine(workDir, launcherSubdir);

            return new Process()
            {
                StartInfo = new ProcessStartInfo
                {
                    FileName = launcherUri,
                    WorkingDirectory = minecraftSettings.InstallRoot,
                    UseShellExecute = true,
                    CreateNoWindow = true
                }
            };
        }

        /// <summary>
        /// Builds a launch through the macOS open -a command, which starts the launcher application
        /// and forwards everything after --args, here --workDir="R", to it.
        /// </summary>
        private static Process BuildLauncherProcess_NativeMacOS()
        {
            var minecraftSettings = ElectronSettingsManager.Instance.GetSetting(s => s.MinecraftSettings, null as MinecraftSettings);
            var installRoot = minecraftSettings.InstallRoot;
            var launcherSubdir = "minecraft-launcher";
            var launcherPath = Path.Combine(installRoot, launcherSubdir);
            var workDirArgs = $"--workDir=\"{installRoot}\"";

            return new Process()
            {
                StartInfo = new ProcessStartInfo
                {
                    FileName = "open",
                    Arguments = $"-a \"{launcherPath}\" --args {workDirArgs}",
                    WorkingDirectory = minecraftSettings.InstallRoot,
                    UseShellExecute = false,
                    RedirectStandardOutput = false,
                    RedirectStandardError = false,
                    RedirectStandardInput = false,
                    CreateNoWindow = true
                }
            };
        }

        /// <summary>
        /// EnvironmentVariables is filled from this process's environment on first access, so the
        /// removals affect only the child; removing a name that is absent does nothing.
        /// </summary>
        private static void DoRemoveJavaEnvironment(ref Process proc)
        {
            var envVariablesCatcher = proc.StartInfo.EnvironmentVariables;
            envVariablesCatcher.Remove("_JAVA_OPTIONS");
            envVariablesCatcher.Remove("JAVA_OPTIONS");
            envVariablesCatcher.Remove("JAVA_TOOL_OPTIONS");
        }

        /// <summary>
        /// Applies user-specified environment variables to a process's environment.
        /// </summary>
        /// <remarks>
        /// A process started through the shell can't be given an environment, so in that case the
        /// variables are skipped rather than failing the launch.
        /// </remarks>
        /// <returns><see langword="true"/> if the variables can apply to this process.</returns>
        public static bool TryApplyUserEnvironment(Process proc, IReadOnlyDictionary<string, string> environmentVariables)
        {
            // Having nothing to apply counts as success, so callers warn only when variables were
            // actually dropped.
            if (environmentVariables == null || environmentVariables.Count == 0)
            {
                return true;
            }

            if (proc.StartInfo.UseShellExecute)
            {
                return false;
            }

            foreach (var pair in environmentVariables)
            {
                // Assigning through the indexer adds or overwrites, so a user value replaces an
                // inherited variable of the same name.
                proc.StartInfo.Environment[pair.Key] = pair.Value;
            }

            return true;
        }

        /// <summary>
        /// Matches only when both codes agree, the HRESULT with E_FAIL and the native code with
        /// ERROR_FILE_NOT_FOUND; every other Win32 failure goes to the general catch in LaunchGame.
        /// </summary>
        private static bool IsWindowsFileNotFoundException(Win32Exception ex)
        {
            return ex.ErrorCode == E_FAIL && ex.NativeErrorCode == ERROR_FILE_NOT_FOUND;
        }

        /// <summary>
        /// Applies bundled hotfixes to three specific old Forge builds before launch; instances
        /// with no mod loader, a non-Forge loader or any other build are left alone.
        /// </summary>
        private async Task DoPrelaunchPatchesAsync()
        {
            try
            {
                if (_minecraftInstance.BaseModLoader == null)
                    return;
                if (_minecraftInstance.BaseModLoader.Type != ModLoaderType.Forge)
                    return;

                // The build is the text after the last dot of the loader name, so a name ending in
                // ".1208" selects "1208"; a name with no dot makes Substring(-1) throw, and the
                // catch reports that as CannotModifyJar.
                var mlName = _minecraftInstance.BaseModLoader.Name;
                // Each case points at the Forge jar for that build under the library root, so the
                // patch is applied to that library jar rather than to a file inside the instance.
                var libRoot = ElectronSettingsManager.Instance.GetSetting(s => s.MinecraftSettings.LibraryRoot, null as string);
                string forgePatch;
                switch (mlName.Substring(mlName.LastIndexOf('.')).TrimStart('.'))
                {
                    case "965":
                        forgePatch = Path.Combine(libRoot, "net\\minecraftforge\\minecraftforge\\9.11.1.965\\minecraftforge-9.11.1.965.jar");
                        break;
                    case "1147":
                        forgePatch = Path.Combine(libRoot, "net\\minecraftforge\\forge\\1.7.2-10.12.2.1147\\forge-1.7.2-10.12.2.1147.jar");
                        break;
                    case "1208":
                        forgePatch = Path.Combine(libRoot, "net\\minecraftforge\\forge\\1.7.10-10.13.0.1208\\forge-1.7.10-10.13.0.1208.jar");
                        break;
                    default:
                        return;
                }

                Logger.Info($"Injecting Forge Hotfix for version {mlName.Substring(mlName.LastIndexOf('.')).TrimStart('.')} ");

                CheckCancellation();
                // The build string also names the embedded zip resource that holds the patch.
                await InjectForgePatchAsync(forgePatch, mlName.Substring(mlName.LastIndexOf('.')).TrimStart('.'));
            }
            catch (Exception e)
            {
                // Every exception in this method is reported as CannotModifyJar.
                throw new InstallTaskFailedException(e, LaunchMinecraftTaskFailureReason.CannotModifyJar, "Error applying Forge hotfixes");
            }
        }

        /// <summary>
        /// Fills in the assets field of version.json when it is missing and a mod loader is
        /// present, deriving the asset index id from the game version.
        /// </summary>
        private void DoAssetIndex()
        {
            try
            {
                Logger.Info("Setting minecraft version.json asset index");

                var versionJson = MinecraftVersionJson.Load(_minecraftInstance.MinecraftVersionJson);
                var numericVersion = _minecraftInstance.GameVersionNumeric;

                // An existing assets value is never overwritten.
                if (versionJson.Assets != null)
                    return;

                var assetIndexId = string.Empty;
                if (_minecraftInstance.BaseModLoader == null || numericVersion == null)
                    return;

                // Examples: 1.7.10 gives "1.7.10"; 1.12.2 gives "1.12"; 1.20.1 first gives "1.20",
                // which the check below turns into null; 1.6.4 matches no rule and keeps the empty
                // string.
                if (_minecraftInstance.GameVersion == "1.7.10")
                    assetIndexId = "1.7.10";
                else if (numericVersion >= new Version(1, 8))
                    assetIndexId = "{0}.{1}".FormatWith(numericVersion.Major, numericVersion.Minor);

                // From 1.19.3 on, the assets field is written as null instead of a major.minor id.
                if (numericVersion >= new Version(1, 19, 3))
                    assetIndexId = null;

                // Didn't hit these rules - don't know what to do with the asset index
                if (assetIndexId == string.Empty)
                {
                    return;
                }

                CheckCancellation();

                // Reached only with null or a non-empty id, and only then is the file saved.
                versionJson.Assets = assetIndexId;
                versionJson.Save(_minecraftInstance.MinecraftVersionJson);
            }
            catch (Exception e)
            {
                throw new InstallTaskFailedException(e, LaunchMinecraftTaskFailureReason.Other, "Error setting asset directory!");
            }
        }

        /// <summary>
        /// For mod-loader instances that are not jar installs, rewrites version.json by either
        /// dropping inheritsFrom or setting or clearing the jar field; jar-install instances and
        /// instances without a loader are saved unchanged.
        /// </summary>
        private void DoJarLocation()
        {
            try
            {
                Logger.Info("Setting Minecraft version.json jar location");

                var versionJson = MinecraftVersionJson.Load(_minecraftInstance.MinecraftVersionJson);

                if (_minecraftInstance.BaseModLoader == null)
                    return;

                // Instances flagged as inherits exceptions only get InheritsFrom cleared, and
                // their jar field stays as it is.
                if (!_minecraftInstance.IsJarInstallVersion && _minecraftInstance.IsInheritsExceptionVersion)
                {
                    versionJson.InheritsFrom = null;
                    versionJson.Save(_minecraftInstance.MinecraftVersionJson);
                    return;
                }

                if (!_minecraftInstance.IsJarInstallVersion)
                {
                    // The loader's installer decides whether to clear the jar field or point it at
                    // the numeric game version string; for example, Version 1.12.2 becomes
                    // "1.12.2".
                    var installer = ModLoaderRepository.Instance.GetInstaller(this, _minecraftInstance.BaseModLoader, _minecraftInstance);
                    if (installer.ShouldClearJarLocation())
                    {
                        versionJson.Jar = null;
                    }
                    else
                    {
                        var gamever = _minecraftInstance.GameVersionNumeric.ToString();
                        versionJson.Jar = gamever;
                    }
                    versionJson.Save(_minecraftInstance.MinecraftVersionJson);
                }
            }
            catch (Exception e)
            {
                throw new InstallTaskFailedException(e, LaunchMinecraftTaskFailureReason.Other, "Error setting jar location!");
            }
        }

        /// <summary>
        /// Restores the version jar from its vanilla backup when one exists, then injects every
        /// file in the instance's jarmods folder, so mods injected at earlier launches are not
        /// injected a second time.
        /// </summary>
        private void DoJarmodInjection()
        {
            try
            {
                if (File.Exists(_minecraftInstance.MinecraftVersionJarOriginal))
                {
                    // Restore the previous vanilla backup for the current game version
                    if (File.Exists(_minecraftInstance.MinecraftVersionJar))
                        File.Delete(_minecraftInstance.MinecraftVersionJar);
                    // The existing jar is deleted first because File.Copy without overwrite throws
                    // when the target exists.
                    File.Copy(_minecraftInstance.MinecraftVersionJarOriginal, _minecraftInstance.MinecraftVersionJar);
                }

                var jarModDir = Path.Combine(_minecraftInstance.InstallPath, "jarmods");

                if (!Directory.Exists(jarModDir))
                    return;

                // Every file in the folder is injected, whatever its extension, in the order
                // Directory.GetFiles returns them, and that order is not guaranteed to be sorted.
                var files = Directory.GetFiles(jarModDir);
                if (files.Length == 0)
                    return;

                var fileCount = (double)files.Length;
                var i = 0;
                foreach (var jar in files)
                {
                    i++;
                    if (ReportsNumericProgress)
                    {
                        // Example: with 3 files, progress goes 33, 66, 100; fileCount is a double,
                        // so the division is not truncated to 0.
                        Progress = (int)((i / fileCount) * 100.0);
                    }
                    CheckCancellation();
                    JarHelper.InjectArchive(_minecraftInstance.MinecraftVersionJar, jar);
                }

                CheckCancellation();
            }
            catch (Exception e)
            {
                throw new InstallTaskFailedException(e, LaunchMinecraftTaskFailureReason.CannotModifyJar, "Error injecting jar mods!");
            }
        }

        /// <summary>
        /// Extracts the embedded "&lt;build&gt;.zip" resource into a fresh temp folder, unzips it,
        /// injects its "&lt;build&gt;" subfolder into the Forge jar at path, clears META-INF and
        /// then deletes the temp folder.
        /// </summary>
        private async Task InjectForgePatchAsync(string path, string build)
        {
            try
            {
                // A missing Forge jar skips the hotfix without an error.
                if (!File.Exists(path))
                    return;

                var tempFolder = new DirectoryInfo(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName()));
                tempFolder.Create();

                string filename = $"{build}.zip";
                // First throws when no resource name contains the file name, and the catch turns
                // that into CannotModifyJar; because Contains is used, any resource name that
                // includes "<build>.zip" matches.
                string resourceName = ResourceHelper.GetResourceNames().First(r => r.Contains(filename));
                string destFilePath = Path.Combine(tempFolder.FullName, filename);
                ResourceHelper.ExtractResourceFile(resourceName, destFilePath);

                await UnzipAsync(new FileInfo(destFilePath), tempFolder);

                CheckCancellation();

                JarHelper.InjectFolder(path, Path.Combine(tempFolder.FullName, build));

                CheckCancellation();

                JarHelper.ClearMetaInf(path); // ThrowIfCancellationRequested() is inside ClearMetaInf
                await DeleteFolderAsync(tempFolder, null);
            }
            catch (Exception e)
            {
                throw new InstallTaskFailedException(e, LaunchMinecraftTaskFailureReason.CannotModifyJar, "Failed to inject forge patch!");
            }
        }

        /// <summary>
        /// Settings are read fresh and passed, with the command's options, to a new
        /// LauncherProfilesHelper, which writes the profile for this launch.
        /// </summary>
        private void InsertProfileForLaunch()
        {
            var minecraftSettings = ElectronSettingsManager.Instance.GetSetting(s => s.MinecraftSettings, null as MinecraftSettings);
            var helper = _launcherProfilesHelperFactory(_minecraftInstance, minecraftSettings, _launcherVisibility, _showGameLog, _resolutionHeight, _resolutionWidth, _additionalJavaArgs, _javaInstallationPath);
            helper.InsertProfile();
        }

        private async Task DoValidateMinecraftVersionAsync()
        {
            try
            {
                // Runs MinecraftVersionInstallTask as a child of this task and waits for it to
                // finish.
                var validateTask = new MinecraftVersionInstallTask(this, _minecraftInstance);
                await validateTask.RunImmediatelyAsync();
            }
            catch (InstallTaskFailedException)
            {
                // Failures that already carry a reason pass through unchanged, so that reason is
                // not replaced.
                throw;
            }
            catch (UnauthorizedAccessException e)
            {
                // Access failures and every other failure are logged and sent to Sentry before
                // being wrapped, with FileAccessDenied or CannotVerifyMinecraftVersion as the
                // reason.
                Logger.Error(e, $"Failed validating Minecraft Version. {LaunchMinecraftTaskFailureReason.FileAccessDenied}");
                _sentryService.CaptureException(e);
                throw new InstallTaskFailedException(e, LaunchMinecraftTaskFailureReason.FileAccessDenied, e.Message);
            }
            catch (Exception e)
            {
                Logger.Error(e, $"Failed validating Minecraft Version. {LaunchMinecraftTaskFailureReason.CannotVerifyMinecraftVersion}");
                _sentryService.CaptureException(e);
                throw new InstallTaskFailedException(e, LaunchMinecraftTaskFailureReason.CannotVerifyMinecraftVersion, "Could not verify Minecraft version.");
            }
        }

        /// <summary>
        /// For game versions 1.0 through 1.5.x, deletes the instance's profile version folder when
        /// it was created on or before a fixed cutoff; deletion errors are logged and the launch
        /// continues.
        /// </summary>
        private async Task DoLegacyRepairCheckAsync()
        {
            var cutoff = new DateTime(2016, 10, 31);
            // A missing instance, version path or numeric version skips the check.
            if (_minecraftInstance == null || _minecraftInstance.ProfileVersionPath == null || _minecraftInstance.GameVersionNumeric == null)
            {
                return;
            }
            // If the major version is 1.5 or lower
            if (_minecraftInstance.GameVersionNumeric.Major == 1 && _minecraftInstance.GameVersionNumeric.Minor <= 5)
            {
                // Example: 1.5.2 qualifies and 1.6.4 does not; a folder that does not exist is
                // left alone.
                var profileVersionPath = new DirectoryInfo(_minecraftInstance.ProfileVersionPath);
                if (profileVersionPath.Exists && profileVersionPath.CreationTime <= cutoff)
                {
                    try
                    {
                        await DeleteFolderAsync(profileVersionPath, null);
                    }
                    catch (Exception e)
                    {
                        Logger.Error(e, "Cannot delete legacy version folder prior to repair");
                    }
                }
            }
        }


        /// <summary>
        /// Returns args.Result when it is already an OperationErrorReason; any other result,
        /// including null, maps to MinecraftErrorGameProcessNotFound.
        /// </summary>
        public static OperationErrorReason GetDefaultCompletedError(InstallTaskCompletedEventArgs args)
        {
            if (args.Result is OperationErrorReason)
            {
                return (OperationErrorReason)args.Result;
            }
            return OperationErrorReason.MinecraftErrorGameProcessNotFound;
        }

        /// <summary>
        /// Only three failure reasons have their own OperationErrorReason; CannotModifyJar, Other
        /// and the rest map to MinecraftErrorGameProcessNotFound.
        /// </summary>
        private OperationErrorReason ConvertLaunchTaskError(LaunchMinecraftTaskFailureReason reason)
        {
            switch (reason)
            {
                case LaunchMinecraftTaskFailureReason.JavaNotInstalled:
                    return OperationErrorReason.MinecraftErrorJavaNotInstalled;
                case LaunchMinecraftTaskFailureReason.CannotVerifyMinecraftVersion:
                    return OperationErrorReason.CannotVerifyMinecraftVersion;
                case LaunchMinecraftTaskFailureReason.FileAccessDenied:
                    return OperationErrorReason.FileAccessDenied;
                default:
                    return OperationErrorReason.MinecraftErrorGameProcessNotFound;
            }
        }
    }
}
