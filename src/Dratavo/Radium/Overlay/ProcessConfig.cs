/*
 * Builds, once, a static table that maps lower-cased process names to candidate configs, each
 * paired with an optional scoring matcher. The static constructor first registers notification
 * games from the game database, and registers them again whenever the database raises Updated. It
 * then layers sections from ProcessConfig.ini on top, through Add for sections with command-line
 * matching and Update for the rest, and finally resolves Current for the running process.
 * GetConfig picks the best-scoring candidate for a process name and falls back to a shared default
 * config. Push paths from registered configs are gathered into one set.
 */
using Dratavo.AddonService.DataModels.Client;
using Dratavo.Common;
using Dratavo.Common.Extensions;
using Dratavo.Friends.Enums;
using Dratavo.Logging;
using Dratavo.Extensions;
using Dratavo.Radium.Games;
using Dratavo.Tools;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Dratavo.Radium.Overlay
{
    public class ProcessConfig
    {
        /// <summary>
        /// Shared zero-length list that GetConfig iterates when no entry exists for a process name,
        /// so that loop needs no null check; it is only ever read.
        /// </summary>
        private static readonly IList<ProcessConfig.Entry> EmptyConfigList = new Entry[0];

        /// <summary>
        /// Fallback returned by GetConfig when no entry matches; it is built in the static
        /// constructor with PreventUpdating off and the GameConfig for id 0.
        /// </summary>
        private static readonly ProcessConfig DefaultProcessConfig;
        /// <summary>
        /// Keyed by lower-cased process name, because TryGetConfigList and GetConfigList both
        /// lower-case it, so lookups ignore case; each list holds every candidate registered for
        /// that name, in registration order.
        /// </summary>
        private static readonly Dictionary<string, List<ProcessConfig.Entry>> _configs;
        /// <summary>
        /// Union of GameCommandPaths from configs that set SupportsGameCommandPush; because it is a
        /// set, a path listed by several sections appears once.
        /// </summary>
        private static readonly HashSet<string> _pushCommandPaths;

        public GameConfig GameConfig { get; private set; }
        /// <summary>
        /// Relies on GameConfig having been assigned, which Add, Update and the default config in
        /// the static constructor do before a config can be returned by GetConfig.
        /// </summary>
        public int GameID
        {
            get { return GameConfig.GameID; }
        }
        public string Name { get; set; }
        public GameStates DefaultGameState { get; set; }
        public string[] GameCommandPaths { get; set; }
        public bool SupportsGameCommandPush { get; set; }
        public bool NativeInjection { get; set; }
        public bool DisableHooking { get; set; }
        public bool PreventUpdating { get; private set; }
        public bool SupportsGameMetrics { get; set; }
        public bool SubmitGameMetricsBeforeExit { get; set; }
        public GameCrashReportMode CrashReportMode { get; set; }
        public Func<FileInfo[]> GetCrashDumpFilesFunc { get; set; }
        public bool CanSuppressToasts { get; set; }
        public bool SkipElevationPrompt { get; set; }
        public bool InterceptMouse { get; set; }
        public bool HidesCursor { get; set; }
        public string OverlayName { get; set; }
        public string DefaultView { get; set; }
        public int DebuggerPort { get; set; }
        public bool OverlayUsesWebServer { get; set; }
        public bool DefaultOverlayEnabled { get; set; }
        public bool DefaultAutomatchEnabled { get; set; }
        public bool UseSetWindowHook { get; set; }
        public bool SupportsAutoMatching { get; set; }

        /// <summary>
        /// Defaults applied before any ini row is read; rows only override the options they name.
        /// PreventUpdating can only change here or through the preventupdating row, since its
        /// setter is private.
        /// </summary>
        private ProcessConfig(bool canPreventClientUpdates)
        {
            DefaultGameState = GameStates.InGame;
            DefaultAutomatchEnabled = true;
            DefaultOverlayEnabled = true;
            PreventUpdating = canPreventClientUpdates;
            SupportsGameMetrics = true;
            CanSuppressToasts = true;
            InterceptMouse = true;
            DefaultView = "NorsaRex/generic.html";
            DebuggerPort = -1;
            OverlayUsesWebServer = true;
        }

        /// <summary>
        /// Order matters: the default config and both collections must exist before
        /// UpdateNotificationGames calls Add; ini sections come after it so Update can replace
        /// entries with the same game id; and Current is resolved last so it sees every
        /// registration.
        /// </summary>
        static ProcessConfig()
        {
            DefaultProcessConfig = new ProcessConfig(false)
            {
                GameConfig = GameConfig.GetConfig(0),
                Name = "Default",
                OverlayName = "default"
            };

            _configs = new Dictionary<string, List<ProcessConfig.Entry>>();
            _pushCommandPaths = new HashSet<string>();

            // Runs registration again on every database update, so notification games that arrive
            // later become matchable.
            GameDatabase.Instance.Updated += (object a, EventArgs b) => { UpdateNotificationGames(); };

            UpdateNotificationGames();

            GetConfig(-1).Platform = FriendPlatform.Steam;
            GetConfig(-2).Platform = FriendPlatform.Origin;
            GetConfig(-3).Platform = FriendPlatform.Rift;

            // A failure opening or parsing the ini is logged by the catch below; sections handled
            // before the failure stay registered, and Current is still resolved afterwards.
            try
            {
                var configPath = Path.Combine(RadiumApp.ApplicationPath, "ProcessConfig.ini");
                var configParser = new OverlayIniParser();

                // FileShare.ReadWrite lets the file be opened even while another handle has it
                // open for writing.
                using (var configStream = new FileStream(configPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                    configParser.Parse(configStream);

                foreach (var section in configParser.Sections.Values)
                {
                    if (section.ClassOnly)
                    {// If this is a class-only sections, don't parse it.
                        continue;
                    }
                    List<string> commandLineArgs;

                    // PreventUpdating and SupportsIdentities are read from these rows before the
                    // per-row loop; SupportsIdentities is only passed on to Update and is not
                    // stored on the config.
                    var sectionProps = configParser.GetVirtualRows(section.Name);
                    var config = new ProcessConfig(configParser.GetValueBool(sectionProps, "PreventUpdating"));
                    var supportsIdentities = configParser.GetValueBool(sectionProps, "SupportsIdentities");

                    var sectionName = section.Name;
                    var firstBrace = sectionName.IndexOf('{');
                    var lastBrace = sectionName.IndexOf('}');

                    // For a section named like "foo{x}", firstBrace is 3 and lastBrace is 5, so
                    // the braces text is "x" and sectionName becomes "foo", the process-name key.
                    // A brace at index 0 is not handled this way.
                    if (firstBrace > 0 && lastBrace > 0 && lastBrace > firstBrace) // {LaunchExe}
                    {
                        var launchExeArgs = sectionName.Substring(firstBrace + 1, lastBrace - (firstBrace + 1));
                        sectionName = sectionName.Substring(0, firstBrace);

                        launchExeArgs.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                    }

                    var gameID = configParser.GetValueInt(sectionProps, "GameID");
                    if (gameID == 0)
                    {
                        // Special case for a section that has no GameID value in the configuration file.
                        gameID = 9999;
                    }

                    // Sections flagged Alpha or Debug are dropped entirely, so no entry is
                    // registered for them.
                    var isAlpha = configParser.GetValueBool(sectionProps, "Alpha");
                    var isDebug = configParser.GetValueBool(sectionProps, "Debug");
                    if (isAlpha || isDebug)
                    {
                        continue;
                    }

                    // The list is assigned fresh for each section inside the loop, so each
                    // command-line matcher closure below captures its own list.
                    commandLineArgs = new List<string>();

                    foreach (var row in sectionProps)
                    {
                        // Option names are compared lower-cased, so ini keys are case-insensitive;
                        // rows prefixed alpha: or debug: are ignored, just as whole Alpha or Debug
                        // sections are.
                        var name = row.Key.ToLowerInvariant();
                        var val = row.Value;

                        if (name.StartsWith("alpha:") || name.StartsWith("debug:"))
                        {
                            continue;
                        }

                        // A row that fails to parse, such as a crashreportmode value that is not a
                        // GameCrashReportMode name, is logged and skipped. That option keeps its
                        // default, and the rest of the section is still applied.
                        try
                        {
                            switch (name)
                            {
                                case "name":
                                    config.Name = val;
                                    break;

                                case "overlayname":
                                    config.OverlayName = val;
                                    break;

                                case "cansuppresstoasts":
                                    config.CanSuppressToasts = configParser.GetValueBool(val);
                                    break;

                                case "commandline":
                                    // Values accumulate across several commandline rows; a
                                    // non-empty list switches this section from Update to Add with
                                    // an argument matcher.
                                    commandLineArgs.AddRange(val.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries));
                                    break;

                                case "crashreportmode":
                                    config.CrashReportMode = (GameCrashReportMode)Enum.Parse(typeof(GameCrashReportMode), val);
                                    break;

                                case "debuggerport":
                                    config.DebuggerPort = configParser.GetValueInt(val);
                                    break;

                                case "overlayuseswebserver":
                                    config.OverlayUsesWebServer = configParser.GetValueBool(val);
                                    break;

                                case "defaultautomatchenabled":
                                    config.DefaultAutomatchEnabled = configParser.GetValueBool(val);
                                    break;

                                case "defaultoverlayenabled":
                                    config.DefaultOverlayEnabled = configParser.GetValueBool(val);
                                    break;

                                case "disablehooking":
                                    config.DisableHooking = configParser.GetValueBool(val);
                                    break;

                                case "gamestate":
                                    config.DefaultGameState = (GameStates)Enum.Parse(typeof(GameStates), val);
                                    break;

                                case "hidescursor":
                                    config.HidesCursor = configParser.GetValueBool(val);
                                    break;

                                case "interceptmouse":
                                    config.InterceptMouse = configParser.GetValueBool(val);
                                    break;

                                case "nativeinjection":
                                    config.NativeInjection = configParser.GetValueBool(val);
                                    break;

                                case "preventupdating":
                                    config.PreventUpdating = configParser.GetValueBool(val);
                                    break;

                                case "supportsgamemetrics":
                                    config.SupportsGameMetrics = configParser.GetValueBool(val);
                                    break;

                                case "viewurl":
                                    // Strips a fixed prefix so DefaultView holds a relative path,
                                    // the same form as the constructor default.
                                    config.DefaultView = val.Replace("coui://addons/", "");
                                    break;

                                case "gamecommandpaths":
                                    config.GameCommandPaths = val.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                                    break;

                                case "skipelevationprompt":
                                    config.SkipElevationPrompt = configParser.GetValueBool(val);
                                    break;

                                case "submitgamemetricsbeforeexit":
                                    config.SubmitGameMetricsBeforeExit = configParser.GetValueBool(val);
                                    break;

                                case "supportsgamecommandpush":
                                    config.SupportsGameCommandPush = configParser.GetValueBool(val);
                                    break;

                                case "supportsautomatching":
                                    config.SupportsAutoMatching = configParser.GetValueBool(val);
                                    break;

                                case "usesetwindowshook":
                                    config.UseSetWindowHook = configParser.GetValueBool(val);
                                    break;

                                // Listed so they neither change the config nor fall through to the
                                // unknown-option warning; gameid, supportsidentities, alpha and
                                // debug were already read from the section before this loop.
                                case "gameid":
                                case "supportsidentities":
                                case "alpha":
                                case "debug":
                                // These options are deprecated.
                                // Handled deprecated options to avoid warnings...
                                case "alwaysuserawwindowsize":
                                case "lagunaport":
                                case "restrictcursor":
                                case "overrideviewportsize":
                                case "coherentuiblackscreenfix":
                                case "extraverbose":
                                case "drawinpresent":
                                case "fpsboost":
                                case "hookreset":
                                case "pseudooverlay":
                                case "usecursorhooks":
                                case "queuedwindowhookdeletion":
                                case "d3d9releasewindow":
                                case "hookrelease":
                                case "used3dx9":
                                case "usemanagedd3d9":
                                case "used3d11create":
                                case "used3d11softwaremode":
                                case "testmode":
                                case "gamepluginholdtabtoshowoverlay":
                                case "gameplugindirectinputfilter":
                                case "gamepluginlol":
                                case "gamepluginlollauncher":
                                case "gamepluginleagueclient":
                                case "gamepluginwow":
                                case "usellhooks":
                                case "enabled":
                                    // Legacy Settings
                                    break;

                                // Unknown names are only logged; the section is still registered.
                                default:
                                    Logger.Warn("Unknown config option", new { name, val });
                                    break;
                            }
                        }
                        catch (Exception ex)
                        {
                            Logger.Error(ex, String.Format("Error processing ProcessConfig [{0}] : {1} = {2}", section.Name, name, val));
                        }
                    }


                    // Only the section whose Name equals this exact title gets a crash-dump
                    // finder; every other config keeps GetCrashDumpFilesFunc null.
                    if (config.Name == "League of Legends")
                    {
                        // Searches the top level of the user temp folder for files matching the
                        // pattern and takes the one with the latest LastWriteTimeUtc. It returns
                        // that file only if it was written less than five minutes ago; otherwise
                        // it returns an empty array, never null.
                        config.GetCrashDumpFilesFunc = () =>
                        {
                            var tempFolder = new DirectoryInfo(Path.GetTempPath());
                            if (tempFolder.Exists == false)
                            {
                                Logger.Warn("Unable to find temp folder, for League of Legends dump files at '" + tempFolder.FullName + "'");
                                return new FileInfo[0];
                            }

                            var dumpFiles = tempFolder.GetFiles("LOL_*.dmp", SearchOption.TopDirectoryOnly);
                            if (dumpFiles?.Any() != true)
                            {
                                return new FileInfo[0];
                            }

                            var mostRecentFile = dumpFiles.OrderByDescending(p => p.LastWriteTimeUtc).First();
                            return (DateTime.UtcNow - mostRecentFile.LastWriteTimeUtc) < TimeSpan.FromMinutes(5) ? new[] { mostRecentFile } : new FileInfo[0];
                        };
                    }

                    if (commandLineArgs.Any())
                    {
                        // Scores 1 when any command-line argument of the process exactly equals a
                        // listed value (List.Contains, case-sensitive), and 0 otherwise. GetConfig
                        // only accepts scores above 0, so a non-matching process never selects
                        // this entry.
                        Add(gameID, sectionName, p =>
                        {
                            string[] cmd = p.GetCommandLineArgs();
                            if (cmd.Any(commandLineArgs.Contains))
                            {
                                Logger.Info("Detected " + config.Name + ": " + p.ProcessName, cmd);
                                return 1f;
                            }
                            Logger.Debug("Not " + config.Name + ": " + p.ProcessName, cmd);
                            return 0f;
                        }, config);
                    }
                    else
                    {
                        // With no commandline rows, Update keeps the matcher of an existing entry
                        // with the same game id under this name, or adds an entry with no matcher.
                        Update(gameID, sectionName, supportsIdentities, config);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Unhandled ProcessConfig.ini parser exception");
            }

            // The process handle is disposed right after the lookup. Current is null if this
            // process's name equals the one GetConfig excludes; otherwise it is at least the
            // default config.
            using (var currentProcess = ProcessEx.GetCurrentProcess())
                Current = GetConfig(currentProcess);
        }

        /// <summary>
        /// Adds one entry per executable of each notification game for which GameConfig.HasConfig
        /// is false. All of a game's executables share one DefaultProcessMatcher built from its
        /// full file list, so each is scored by the same required and optional files. Any exception
        /// is logged once and stops the remaining games.
        /// </summary>
        public static void UpdateNotificationGames()
        {
            try
            {
                var notificationGames = GameDatabase.Instance.NotificationGames.ToList();
                Logger.Info("Updating notification games: " + notificationGames.Count);
                foreach (var notificationGame in notificationGames)
                {
                    if (GameConfig.HasConfig(notificationGame.Id)) { continue; }
                    var matcher = new DefaultProcessMatcher(notificationGame.PlatformFiles());

                    foreach (var platformFile in notificationGame.PlatformFiles())
                    {
                        if (platformFile.FileType == GameFileType.InstallerExe)
                        {
                            continue;
                        }

                        // Only .exe files count, compared case-insensitively; a name the Path
                        // methods cannot parse yields null and is skipped instead of aborting the
                        // update.
                        var extension = SafelyGetExtension(platformFile.FileName);
                        if (extension == null || extension.ToLowerInvariant() != ".exe")
                        {
                            continue;
                        }

                        // The name without extension becomes the process-name key; a file Game.exe
                        // is registered under game after lower-casing.
                        var fileName = SafelyGetFileNameWithoutExtension(platformFile.FileName);
                        if (fileName == null)
                        {
                            continue;
                        }

                        // Patch executables get PreventUpdating on through the constructor;
                        // executables other than the main one start as NotPlaying, and hooking is
                        // disabled for every entry made here.
                        var isPatcher = platformFile.FileType == GameFileType.PatchExe;

                        Add(notificationGame.Id, fileName, new ProcessMatcher(matcher.Match), new ProcessConfig(isPatcher)
                        {
                            Name = notificationGame.Name,
                            // Patchers do not need to show an overlay
                            DefaultGameState = platformFile.FileType == GameFileType.MainExe ? GameStates.InGame : GameStates.NotPlaying,
                            DisableHooking = true,
                        });
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }

        /// <summary>
        /// Returns a fresh copy on every get, so callers cannot change the underlying set.
        /// </summary>
        public static IList<string> PushCommandPaths
        {
            get
            {
                return _pushCommandPaths.ToList();
            }
        }

        /// <summary>
        /// Set only at the end of the static constructor; it is not recomputed when
        /// UpdateNotificationGames later adds entries.
        /// </summary>
        public static ProcessConfig Current
        {
            get;
            private set;
        }

        /// <summary>
        /// Pairs a config with the matcher that scores whether a process is that game; a null
        /// Matcher marks an entry from Update, which is taken only as a fallback.
        /// </summary>
        private struct Entry
        {
            public readonly ProcessMatcher Matcher;
            public readonly ProcessConfig Config;

            public Entry(ProcessMatcher matcher, ProcessConfig config)
            {
                Matcher = matcher;
                Config = config;
            }
        }

        /// <summary>
        /// Keeps the candidate with the highest strictly positive score, and on a tie keeps the
        /// earlier entry. An entry without a matcher is taken only if nothing is chosen when it is
        /// reached, and a later positive score still replaces it. A matcher that throws is logged
        /// and skipped. Example: entries [no-matcher A, B scoring 0.5, C scoring 0.5] give B.
        /// </summary>
        public static ProcessConfig GetConfig(ProcessEx p)
        {
            var name = p.ProcessName;

            // This one fixed name, compared ignoring case, yields null instead of any config.
            if (string.Equals(name, "Dratavo", StringComparison.InvariantCultureIgnoreCase)) { return null; }

            var list = TryGetConfigList(name) ?? EmptyConfigList;

            ProcessConfig result = null;

            float bestScore = 0f;
            foreach (var entry in list)
            {
                try
                {
                    var matcher = entry.Matcher;

                    if (matcher != null)
                    {
                        var score = matcher(p);
                        if (score > bestScore)
                        {
                            result = entry.Config;
                            bestScore = score;
                        }
                    }
                    else if (result == null)
                    {
                        result = entry.Config;
                    }
                }
                catch (Exception ex)
                {
                    Logger.Warn(ex);
                }
            }
            // Falls back to the shared default, so only the excluded name above returns null.
            return result ?? DefaultProcessConfig;
        }

        /// <summary>
        /// Returns the first config whose OverlayName is exactly equal, searching all lists in
        /// dictionary enumeration order, or null if none matches.
        /// </summary>
        public static ProcessConfig GetConfigByOverlayName(string overlayName)
        {
            var config = _configs.Values.SelectMany(x => x).Select(e => e.Config).FirstOrDefault(c => c.OverlayName == overlayName);
            return config;
        }

        /// <summary>
        /// Lower-cases the name to match how GetConfigList stores keys; callers treat a null result
        /// as no entries.
        /// </summary>
        private static List<ProcessConfig.Entry> TryGetConfigList(string processName)
        {
            return _configs.TryGetValue(processName.ToLowerInvariant());
        }

        /// <summary>
        /// Creates and stores an empty list the first time a name is used, so callers can always
        /// append to it.
        /// </summary>
        private static List<ProcessConfig.Entry> GetConfigList(string processName)
        {
            var list = TryGetConfigList(processName);
            if (list == null)
            {
                list = new List<ProcessConfig.Entry>();
                _configs.Add(processName.ToLowerInvariant(), list);
            }
            return list;
        }

        /// <summary>
        /// Links the config to its GameConfig and records the process name there, then appends a
        /// new entry even if one already exists for this name. Each call overwrites
        /// SupportsAutomatching on the shared GameConfig, so the last config added for a game id
        /// decides it.
        /// </summary>
        private static void Add(int gameID, string processName, ProcessMatcher matcher, ProcessConfig config)
        {
            var gameConfig = GameConfig.GetConfig(gameID);
            gameConfig.ProcessNames.Add(processName);
            config.GameConfig = gameConfig;
            gameConfig.SupportsAutomatching = config.SupportsAutoMatching;
            GetConfigList(processName).Add(new ProcessConfig.Entry(matcher, config));

            if (config.SupportsGameCommandPush && config.GameCommandPaths != null)
            {
                foreach (var path in config.GameCommandPaths)
                {
                    _pushCommandPaths.Add(path);
                }
            }
        }

        /// <summary>
        /// Every name gets the same config instance and matcher.
        /// </summary>
        private static void Add(int gameID, IEnumerable<string> processNames, ProcessMatcher matcher, ProcessConfig config)
        {
            foreach (string name in processNames)
            {
                Add(gameID, name, matcher, config);
            }
        }

        /// <summary>
        /// Unlike Add, this does not record processName in GameConfig.ProcessNames.
        /// SupportsIdentities is OR-ed in, so once any section for a game id sets it, later ones
        /// cannot clear it. Only the first entry with the same game id is replaced, and its matcher
        /// is kept, so an ini section can swap in its config behind a matcher registered earlier.
        /// </summary>
        private static void Update(int gameID, string processName, bool supportsIdentities, ProcessConfig config)
        {
            config.GameConfig = GameConfig.GetConfig(gameID);
            config.GameConfig.SupportsIdentities |= supportsIdentities;
            config.GameConfig.SupportsAutomatching = config.SupportsAutoMatching;
            var list = GetConfigList(processName);

            // Look for existing ProcessConfig with same gameID.  
            var replaced = false;
            for (int i = 0; i < list.Count; ++i)
            {
                ProcessConfig.Entry existing = list[i];
                if (existing.Config.GameID == gameID)
                {
                    // update existing entry
                    list[i] = new ProcessConfig.Entry(existing.Matcher, config);
                    replaced = true;
                    break;
                }
            }
            // just add it with no process matching
            if (!replaced)
            {
                list.Add(new ProcessConfig.Entry(null, config));
            }

            if (config.SupportsGameCommandPush && config.GameCommandPaths != null)
            {
                foreach (var path in config.GameCommandPaths)
                {
                    _pushCommandPaths.Add(path);
                }
            }
        }

        private static void Update(int gameID, IEnumerable<string> processNames, bool supportsIdentities, ProcessConfig config)
        {
            foreach (string name in processNames)
            {
                Update(gameID, name, supportsIdentities, config);
            }
        }

        /// <summary>
        /// The Path methods can throw on malformed names; any exception becomes null, so one bad
        /// file name only skips that file.
        /// </summary>
        private static string SafelyGetExtension(string filename)
        {
            try
            {
                return Path.GetExtension(filename);
            }
            catch
            {
                return null;
            }
        }

        private static string SafelyGetFileNameWithoutExtension(string filename)
        {
            try
            {
                return Path.GetFileNameWithoutExtension(filename);
            }
            catch
            {
                return null;
            }
        }
    }
}
