/*
 * Rewrites launcher_profiles.json under the settings' install root so it holds exactly one
 * profile, built from this helper's game instance and launch options. InsertProfile and
 * SetVanillaLauncherProfile first read the file and pick format 1, 2 or 3 from its version keys.
 * If the file is missing or unreadable, they use a fresh format 3 object. Each then builds a
 * profile of the matching class and passes it to an InsertProfileVersionN method, which adds the
 * Java directory and arguments. The format 1 path and SetProfileVersion2/3 then clear the old
 * profiles, apply resolution and settings, and write the file. Read failures are only logged;
 * write failures become InstallTaskFailedException.
 */
using System;
using System.IO;
using Dratavo.Logging;
using Dratavo.Radium.InstallManagement;
using Dratavo.Domain.IO;
using Dratavo.Games.Minecraft.Launcher.Profiles.Version3;
using Dratavo.Games.Minecraft.Launcher.Profiles.Version2;
using Dratavo.Games.Minecraft.Launcher.Profiles.Version1;
using Dratavo.Domain.Settings.Minecraft;
using Dratavo.Domain.Minecraft.Launcher;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Dratavo.Games.Minecraft.InstallTasks;

namespace Dratavo.Games.Minecraft.Launcher.Profiles
{
    public class LauncherProfilesHelper
    {
        /// <summary>
        /// Used for every read and write of the profiles file; only the existence check in
        /// GetLauncherProfileType goes straight to File.
        /// </summary>
        private readonly IFileSystemService _fileSystemService;
        /// <summary>
        /// Supplies the profile name, game directory and version id in InsertProfile;
        /// SetVanillaLauncherProfile does not use it.
        /// </summary>
        private readonly MinecraftGameInstance _minecraftInstance;
        /// <summary>
        /// Only InstallRoot is used, as the folder holding launcher_profiles.json.
        /// </summary>
        private readonly MinecraftSettings _minecraftSettings;
        /// <summary>
        /// When null, JavaDir stays unset and, because nulls are ignored on save, no javaDir key is
        /// written.
        /// </summary>
        private readonly string _javaInstallationPath;
        /// <summary>
        /// Format 1 turns this into a visibility sentence on the profile; formats 2 and 3 reduce it
        /// to the keepLauncherOpen flag, which is false only for Close.
        /// </summary>
        private readonly MinecraftLauncherVisibilityOption _launcherVisibility;
        private readonly bool _showGameLog;
        /// <summary>
        /// Height and width reach formats 2 and 3 as plain ints, and format 1 as strings capped at
        /// 9999.
        /// </summary>
        private readonly int _resolutionHeight;
        private readonly int _resolutionWidth;
        /// <summary>
        /// Always assigned to JavaArgs, even when null or empty; a null value is left out of the
        /// saved JSON, an empty one is written as an empty string.
        /// </summary>
        private readonly string _additionalJavaArguments;

        /// <summary>
        /// Takes every constructor argument except the file system service, in the same order, so a
        /// caller can create helpers with per-launch values while the service is supplied
        /// separately.
        /// </summary>
        public delegate LauncherProfilesHelper Factory(
            MinecraftGameInstance minecraftInstance,
            MinecraftSettings minecraftSettings,
            MinecraftLauncherVisibilityOption launcherVisibility,
            bool showGameLog,
            int resolutionHeight,
            int resolutionWidth,
            string additionalJavaArguments,
            string javaInstallationPath
            );

        /// <summary>
        /// Only stores the values; nothing is read or checked until one of the two public methods
        /// runs.
        /// </summary>
        public LauncherProfilesHelper(
            IFileSystemService fileSystemService,
            MinecraftGameInstance minecraftInstance,
            MinecraftSettings minecraftSettings,
            MinecraftLauncherVisibilityOption launcherVisibility,
            bool showGameLog,
            int resolutionHeight,
            int resolutionWidth,
            string additionalJavaArguments,
            string javaInstallationPath)
        {
            _fileSystemService = fileSystemService;
            _minecraftInstance = minecraftInstance;
            _minecraftSettings = minecraftSettings;
            _launcherVisibility = launcherVisibility;
            _showGameLog = showGameLog;
            _resolutionHeight = resolutionHeight;
            _resolutionWidth = resolutionWidth;
            _additionalJavaArguments = additionalJavaArguments;
            _javaInstallationPath = javaInstallationPath;
        }

        /// <summary>
        /// Makes this game instance the only profile in the file. Formats 1 and 2 also mark it as
        /// selected.
        /// </summary>
        public void InsertProfile()
        {
            // ReadLauncherProfile returns null on any failure, so a missing or corrupt file is
            // replaced by a new format 3 object and nothing from the old file survives.
            ILauncherProfiles launcherProfiles = ReadLauncherProfile(LauncherProfilesPath) ?? new LauncherProfilesVersion3();

            if (launcherProfiles is LauncherProfilesVersion1)
            {
                // Format 1 profiles carry no type or timestamps; visibility, Java settings and
                // resolution are added later by InsertProfileVersion1.
                LauncherProfileVersion1 profile = new LauncherProfileVersion1
                {
                    Name = this._minecraftInstance.Name,
                    GameDir = this._minecraftInstance.InstallPath,
                    LastVersionId = this._minecraftInstance.ProfileVersion,
                };

                InsertProfileVersion1((LauncherProfilesVersion1)launcherProfiles, profile);
            }
            else if (launcherProfiles is LauncherProfilesVersion2)
            {
                // Both timestamps take the current UTC time. InsertProfileVersion2 adds the Java
                // settings, and SetProfileVersion2 adds the resolution and global settings.
                LauncherProfileVersion2 profile = new LauncherProfileVersion2
                {
                    Name = this._minecraftInstance.Name,
                    Type = "custom",
                    GameDir = this._minecraftInstance.InstallPath,
                    LastVersionId = this._minecraftInstance.ProfileVersion,
                    Created = DateTime.UtcNow,
                    LastUsed = DateTime.UtcNow
                };

                InsertProfileVersion2((LauncherProfilesVersion2)launcherProfiles, profile);
            }
            else if (launcherProfiles is LauncherProfilesVersion3)
            {
                // Same field values as the format 2 branch, built on the format 3 class so it fits
                // LauncherProfilesVersion3.Profiles.
                LauncherProfileVersion3 profile = new LauncherProfileVersion3
                {
                    Name = this._minecraftInstance.Name,
                    Type = "custom",
                    GameDir = this._minecraftInstance.InstallPath,
                    LastVersionId = this._minecraftInstance.ProfileVersion,
                    Created = DateTime.UtcNow,
                    LastUsed = DateTime.UtcNow
                };

                InsertProfileVersion3((LauncherProfilesVersion3)launcherProfiles, profile);
            }
        }

        /// <summary>
        /// Like InsertProfile, but for the plain game: the one profile left in the file runs the
        /// latest release from the launcher's own game folder, with this helper's launch options.
        /// </summary>
        public void SetVanillaLauncherProfile()
        {
            // Used as both profile name and dictionary key, so the file ends up with a single
            // entry keyed Minecraft.
            const string name = "Minecraft";
            // Serves as both the profile type and the version id for formats 2 and 3; the format 1
            // profile gets neither.
            const string latestRelease = "latest-release";
            ILauncherProfiles launcherProfiles = ReadLauncherProfile(LauncherProfilesPath) ?? new LauncherProfilesVersion3();

            if (launcherProfiles is LauncherProfilesVersion1)
            {
                // Only the name is set, so GameDir and LastVersionId stay null and are omitted
                // from the saved JSON. InsertProfileVersion1 still adds visibility, Java settings
                // and resolution.
                InsertProfileVersion1((LauncherProfilesVersion1)launcherProfiles, new LauncherProfileVersion1 { Name = name });
            }
            else if (launcherProfiles is LauncherProfilesVersion2)
            {
                // No GameDir is set here, so the written profile has no gameDir key.
                InsertProfileVersion2((LauncherProfilesVersion2)launcherProfiles, new LauncherProfileVersion2
                {
                    Name = name, Type = latestRelease, LastVersionId = latestRelease, Created = DateTime.UtcNow, LastUsed = DateTime.UtcNow
                });
            }
            else if (launcherProfiles is LauncherProfilesVersion3)
            {
                InsertProfileVersion3((LauncherProfilesVersion3)launcherProfiles, new LauncherProfileVersion3
                {
                    Name = name, Type = latestRelease, LastVersionId = latestRelease, Created = DateTime.UtcNow, LastUsed = DateTime.UtcNow
                });
            }
        }

        /// <summary>
        /// The path of the launcher profiles
        /// </summary>
        private string LauncherProfilesPath
        {
            // Example: an InstallRoot of C:\Games\mc gives C:\Games\mc\launcher_profiles.json.
            get { return Path.Combine(_minecraftSettings.InstallRoot, @"launcher_profiles.json"); }
        }

        #region json read/write methods

        /// <summary>
        /// Reads the launcher profile
        /// </summary>
        /// <param name="path">The path to the profile</param>
        /// <returns>The launcher profiles</returns>
        private ILauncherProfiles ReadLauncherProfile(string path)
        {
            // Any failure while detecting the format, reading or deserializing is logged as a
            // warning and turned into null. That covers the FileNotFoundException thrown by
            // GetLauncherProfileType for a missing file.
            try
            {
                Type profileType = GetLauncherProfileType(path);

                Logger.Info("Reading launcher_profiles.json from " + path);

                // The file is read a second time, now deserialized into the detected type.
                // ChangeType returns the object as that type, and the cast succeeds because each
                // candidate class implements ILauncherProfiles.
                return (ILauncherProfiles)Convert.ChangeType(JsonConvert.DeserializeObject(_fileSystemService.ReadFile(path), profileType), profileType);
            }
            catch (Exception ex)
            {
                Logger.Warn(ex, "Cannot read launcher_profiles.json from " + path + ". Creating new (legacy) profile.");
                return null;
            }
        }

        /// <summary>
        /// Determine which launcher profile object to use based on the version key in the json
        /// </summary>
        /// <param name="path">The launcher profile path</param>
        /// <returns>The type needed to read the object</returns>
        private Type GetLauncherProfileType(string path)
        {
            // Checked on the real file system rather than through _fileSystemService; the
            // exception ends in ReadLauncherProfile's catch.
            if (!File.Exists(path))
            {
                throw new FileNotFoundException(path);
            }

            int formatVersion = 0;
            // This parse sits outside the inner try, so malformed JSON or a non-object root
            // propagates to ReadLauncherProfile.
            JObject json = JObject.Parse(_fileSystemService.ReadFile(path));
            // Any lookup or cast failure in this block, such as launcherVersion holding a string
            // instead of an object, is swallowed and leaves formatVersion at 0.
            try {
                // launcherVersion wins when both keys exist. Example:
                // {"launcherVersion":{"profilesFormat":2}} gives 2, {"version":3} gives 3, and {}
                // leaves 0.
                if (json.TryGetValue("launcherVersion", out var launcher))
                {
                    // A missing profilesFormat key yields a null token and so format 0.
                    JToken profilesFormat = launcher["profilesFormat"];
                    formatVersion = profilesFormat == null ? 0 : (int)profilesFormat;
                }
                else if (json.TryGetValue("version", out var providerVersion))
                {
                    formatVersion = providerVersion == null ? 0 : (int)providerVersion;
                }
            }
            catch { }
            // Zero and every unlisted number fall to format 3, the same class used when the file
            // cannot be read; a profilesFormat of 4 is therefore read as format 3.
            switch (formatVersion)
            {
                case 1: return typeof(LauncherProfilesVersion1);
                case 2: return typeof(LauncherProfilesVersion2);
                case 3: return typeof(LauncherProfilesVersion3);
                default: return typeof(LauncherProfilesVersion3);
            }
        }


        /// <summary>
        /// Saves the Minecraft launcher profile json
        /// </summary>
        /// <param name="path">The profile JSON path</param>
        /// <param name="lp">The profile object</param>
        private void SaveLauncherProfiles(string path, ILauncherProfiles lp)
        {
            Logger.Info("Saving launcher_profiles.json");

            // Null properties are dropped, so unset strings and objects such as Locale or JavaDir
            // do not appear. Value types such as the Settings booleans, Created and LastUsed are
            // always written.
            JsonSerializerSettings settings = new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore };
            string json = JsonConvert.SerializeObject(lp, Formatting.Indented, settings);

            Logger.Info("Writing profile to: " + path);
            // Write exceptions propagate; each caller wraps them in InstallTaskFailedException.
            _fileSystemService.WriteFile(path, json);
        }
        #endregion

        #region profile inserting methods

        /// <summary>
        /// Inserts the version 1 profile into the profiles JSON
        /// </summary>
        /// <param name="lp">The profile to insert into</param>
        private void InsertProfileVersion1(LauncherProfilesVersion1 lp, LauncherProfileVersion1 profile)
        {
            // Format 1 stores visibility as a sentence on the profile rather than as a global
            // setting.
            profile.LauncherVisibilityOnGameClose = GetLauncherVisibility(_launcherVisibility);
            // Every existing profile is dropped, and adding after the clear means Add cannot hit a
            // duplicate name. Other top-level data, such as the authentication database, is saved
            // as read.
            lp.Profiles.Clear();
            if (_javaInstallationPath != null)
            {
                profile.JavaDir = _javaInstallationPath;
            }

            profile.JavaArgs = _additionalJavaArguments;

            // The ints become strings, which the ResolutionVersion1 setters parse back and cap:
            // 1080 stays "1080", 12000 becomes "9999".
            profile.Resolution = new ResolutionVersion1
            {
                Height = _resolutionHeight.ToString(),
                Width = _resolutionWidth.ToString()
            };

            // Name is the dictionary key and must not be null, or Add throws outside the try below
            // and reaches the caller unwrapped.
            lp.Profiles.Add(profile.Name, profile);
            lp.SelectedProfile = profile.Name;

            Logger.Info("Inserting pre-launch profile (version format 1)", profile);

            // Only save failures are wrapped, with CannotInjectProfile as the reason and the
            // original exception passed along.
            try
            {
                SaveLauncherProfiles(LauncherProfilesPath, lp);
            }
            catch (Exception ex)
            {
                throw new InstallTaskFailedException(ex, LaunchMinecraftTaskFailureReason.CannotInjectProfile, "Cannot insert profile into launcher_profiles.json");
            }
        }

        /// <summary>
        /// Inserts the version 2 profile into the profiles JSON
        /// </summary>
        /// <param name="lp">The profile to insert into</param>
        private void InsertProfileVersion2(LauncherProfilesVersion2 lp, LauncherProfileVersion2 profile)
        {
            // Same Java handling as format 1; clearing, settings, resolution and saving happen in
            // SetProfileVersion2.
            if (_javaInstallationPath != null)
            {
                profile.JavaDir = _javaInstallationPath;
            }

            profile.JavaArgs = _additionalJavaArguments;

            SetProfileVersion2(lp, profile);
        }

        /// <summary>
        /// Inserts the version 3 profile into the profiles JSON
        /// </summary>
        /// <param name="lp">The profile to insert into</param>
        private void InsertProfileVersion3(LauncherProfilesVersion3 lp, LauncherProfileVersion3 profile)
        {
            // Same as format 2; the rest, including the save, is in SetProfileVersion3.
            if (_javaInstallationPath != null)
            {
                profile.JavaDir = _javaInstallationPath;
            }

            profile.JavaArgs = _additionalJavaArguments;

            SetProfileVersion3(lp, profile);
        }
        #endregion

        #region private helpers

        /// <summary>
        /// Gets the launcher visibility option for the Minecraft profile depending on the type
        /// </summary>
        /// <param name="launcherVisibility">The launcher visibility type</param>
        private string GetLauncherVisibility(MinecraftLauncherVisibilityOption launcherVisibility)
        {
            // Close and any value outside the three named options map to the closing sentence,
            // which is stored verbatim in LauncherVisibilityOnGameClose.
            switch (launcherVisibility)
            {
                case MinecraftLauncherVisibilityOption.Keep:
                    return "keep the launcher open";
                case MinecraftLauncherVisibilityOption.Hide:
                    return "hide launcher and re-open when game closes";
                case MinecraftLauncherVisibilityOption.Close:
                default:
                    return "close launcher when game starts";
            }
        }

        /// <summary>
        /// Sets the profile values for launcher profiles version 2
        /// </summary>
        /// <param name="lp">The profile to set the values on</param>
        /// <param name="profile">The profile</param>
        private void SetProfileVersion2(LauncherProfilesVersion2 lp, LauncherProfileVersion2 profile)
        {
            // Besides clearing all profiles, the whole Settings object is replaced. Values read
            // from the file, such as locale or enableSnapshots, reset to defaults, and the null
            // Locale is then omitted on save.
            lp.Profiles.Clear();
            lp.Settings = new Settings();
            // Keep and Hide both give true and Close gives false, so format 2 cannot tell Hide
            // apart from Keep.
            lp.Settings.KeepLauncherOpen = _launcherVisibility != MinecraftLauncherVisibilityOption.Close;

            // A new Settings has ShowGameLog false, so assigning only when true gives the same
            // result as format 3's direct assignment.
            if (_showGameLog)
            {
                lp.Settings.ShowGameLog = _showGameLog;
            }

            // Unlike format 1, the ints are stored unchanged, with no cap.
            profile.Resolution = new Resolution
            {
                Height = _resolutionHeight,
                Width = _resolutionWidth
            };

            lp.Profiles.Add(profile.Name, profile);
            // Selects the new profile by the same name used as its key.
            lp.SelectedProfile = profile.Name;

            Logger.Info("Inserting pre-launch profile (version format 2)", profile);

            try
            {
                SaveLauncherProfiles(LauncherProfilesPath, lp);
            }
            catch (Exception ex)
            {
                throw new InstallTaskFailedException(ex, LaunchMinecraftTaskFailureReason.CannotInjectProfile, "Cannot insert profile into launcher_profiles.json");
            }
        }

        /// <summary>
        /// Sets the profile values for launcher profiles version 3
        /// </summary>
        /// <param name="lp">The profile to set the values on</param>
        /// <param name="profile">The profile</param>
        private void SetProfileVersion3(LauncherProfilesVersion3 lp, LauncherProfileVersion3 profile)
        {
            // Settings is reset as in format 2, but this model has no selected-profile field, so
            // nothing is marked selected; Version keeps the value read from the file.
            lp.Profiles.Clear();
            lp.Settings = new Settings();
            lp.Settings.KeepLauncherOpen = _launcherVisibility != MinecraftLauncherVisibilityOption.Close;
            lp.Settings.ShowGameLog = _showGameLog;

            profile.Resolution = new Resolution
            {
                Height = _resolutionHeight,
                Width = _resolutionWidth
            };

            lp.Profiles.Add(profile.Name, profile);

            Logger.Info("Inserting pre-launch profile (version format 3)", profile);

            try
            {
                SaveLauncherProfiles(LauncherProfilesPath, lp);
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Failed inserting profile to launcher_profiles.json.");
                throw new InstallTaskFailedException(ex, LaunchMinecraftTaskFailureReason.CannotInjectProfile, "Cannot insert profile into launcher_profiles.json");
            }
        }
        #endregion
    }
}
