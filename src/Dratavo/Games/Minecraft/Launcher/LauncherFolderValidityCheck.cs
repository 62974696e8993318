/*
 * Decides whether a folder is usable as a launcher folder. The public methods hold only the
 * dependencies; each call builds a private instance for one directory, whose constructor runs an
 * ordered chain of checks. The first failing check writes Result with its code and stops the
 * chain; if every check passes, Result becomes Valid. IsValid reduces this to a bool, while Check
 * returns the full result and logs invalid codes. Any exception maps to false or to an Unknown
 * result.
 */
using Dratavo.Common.IO;
using Dratavo.Domain.Minecraft.Launcher;
using Dratavo.Domain.Platform;
using Dratavo.Domain.Settings;
using Dratavo.Extensions;
using Dratavo.Logging;
using Dratavo.Radium.Minecraft.Launcher;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Dratavo.Games.Minecraft.Launcher
{
    public class LauncherFolderValidityCheck : ILauncherFolderValidityCheck
    {
        public delegate ILauncherFolderValidityCheck Factory(DirectoryInfo directory);
        private static readonly LogCategory _logger = new(nameof(LauncherFolderValidityCheck));

        // Minecraft launcher INVALID_PATH_CHARS
        private static readonly char[] _invalidMinecraftPathChars = { '\u0021' };

        private readonly IPlatformResolver _platformResolver;
        private readonly ISettingsRepository _settingsRepository;

        /// <summary>
        /// Set only by the private constructor; the dependency-holding instance leaves it null.
        /// </summary>
        private DirectoryInfo _directory;

        /// <summary>
        /// Stays null on the dependency-holding instance; it is filled by PerformValidations or by
        /// CreateUnknown.
        /// </summary>
        public MinecraftLauncherFolderValidityResult Result { get; private set; }

        public LauncherFolderValidityCheck(IPlatformResolver platformResolver, ISettingsRepository settingsRepository)
        {
            _platformResolver = platformResolver;
            _settingsRepository = settingsRepository;
        }

        /// <summary>
        /// Validation runs inside the constructor, so each directory gets its own throwaway object
        /// with its own Result.
        /// </summary>
        private LauncherFolderValidityCheck(IPlatformResolver platformResolver, ISettingsRepository settingsRepository, DirectoryInfo directory, bool printOnError = false) : this(platformResolver, settingsRepository)
        {
            _directory = directory;
            PerformValidations();

            if (printOnError)
                PrintLogOnError();
        }

        public bool IsValid(DirectoryInfo directory)
        {
            try
            {
                // Any exception, including the NullReferenceException from a null directory in
                // ValidateRootDrives, yields false rather than propagating.
                return new LauncherFolderValidityCheck(_platformResolver, _settingsRepository, directory).Result.Code == MinecraftLauncherFolderValidityCode.Valid;
            }
            catch (Exception e)
            {
                Logger.Error(e, $"{(nameof(Minecraft))} launcher folder validity check failed.");
                return false;
            }
        }

        public MinecraftLauncherFolderValidityResult Check(DirectoryInfo directory)
        {
            try
            {
                // Passing true logs the failing code for any result that is not Valid.
                return new LauncherFolderValidityCheck(_platformResolver, _settingsRepository, directory, true).Result;
            }
            catch (Exception e)
            {
                Logger.Error(e, $"{(nameof(Minecraft))} launcher folder validity check failed.");
                // The Unknown result takes the place of a failed check, so callers always receive
                // a non-null result.
                return CreateUnknown().Result;
            }
        }

        private LauncherFolderValidityCheck CreateUnknown()
        {
            return new LauncherFolderValidityCheck(_platformResolver, _settingsRepository)
            {
                Result = new MinecraftLauncherFolderValidityResult(MinecraftLauncherFolderValidityCode.Unknown)
            };
        }

        private void PerformValidations()
        {
            // Order decides the reported code. For example, "C:\" fails the root check first.
            // "D:\Games\.minecraft\x" passes the first three checks and then fails the folder-name
            // check.
            var initialValidationChecks = new List<Func<bool>>()
            {
                () => ValidateRootDrives(),
                () => ValidateUnicodeChar(),
                () => ValidatePathChars(),
                () => ValidateFolderNames(),
                () => ValidateForbiddenPaths(),
            };

            foreach (var validationCheck in initialValidationChecks)
            {
                // A check that returns false has already written Result, so stopping here keeps
                // that code.
                if (!validationCheck())
                    return;
            }

            // If the first checks pass it means the given folder is valid and should be able to read files
            Result = new MinecraftLauncherFolderValidityResult(MinecraftLauncherFolderValidityCode.Valid);
        }

        private bool ValidateRootDrives()
        {
            // Parent is null only for a root such as "C:\" or "/", so folders placed directly on a
            // drive are rejected.
            if (_directory.Parent == null)
            {
                Result = new MinecraftLauncherFolderValidityResult(MinecraftLauncherFolderValidityCode.InvalidRootDrive, _directory.FullName);
                return false;
            }
            return true;
        }

        private bool ValidateUnicodeChar()
        {
            var path = _directory.FullName;
            for (int i = 0; i < path.Length; i++)
            {
                var c = path[i];
                if (c.IsNonLatinChar())
                {
                    // Only the first offending character is reported, as the result detail.
                    Result = new MinecraftLauncherFolderValidityResult(MinecraftLauncherFolderValidityCode.InvalidHasUnicodeChars, $"{c}");
                    return false;
                }
            }
            return true;
        }

        private bool ValidatePathChars()
        {
            // Computed once per call instead of once per character.
            var invalidPathChars = GetPlatformInvalidPathChars();
            var path = _directory.FullName;
            for (int i = 0; i < path.Length; i++)
            {
                var c = path[i];
                if (invalidPathChars.Contains(c))
                {
                    Result = new MinecraftLauncherFolderValidityResult(MinecraftLauncherFolderValidityCode.InvalidBadPathChars, $"{c}");
                    return false;
                }
            }
            return true;
        }

        private bool ValidateFolderNames()
        {
            var folderNames = CreateFolderValidationList();
            // The path is lowercased and matched as a substring anywhere, so a folder named
            // "old.minecraft2" also matches ".minecraft".
            var path = _directory.FullName.ToLower();

            foreach (var folder in folderNames)
            {
                var folderName = folder.Key;

                // Keys are tried in list order, so the first match decides the reported code.
                if (path.Contains(folderName))
                {
                    var reason = folder.Value;
                    Result = new MinecraftLauncherFolderValidityResult(reason);
                    return false;
                }
            }
            return true;
        }

        private bool ValidateForbiddenPaths()
        {
            // The list is empty when no install path qualifies, and then this check passes.
            var forbiddenPaths = CreateForbiddenPathsList();
            var path = _directory.FullName.ToLower();

            foreach (var forbiddenPath in forbiddenPaths)
            {
                var blockedPath = forbiddenPath.Key;

                // This is a plain string prefix test on lowercase text, so the install path and
                // every path that begins with its text are rejected.
                if (path.StartsWith(blockedPath))
                {
                    var reason = forbiddenPath.Value;
                    Result = new MinecraftLauncherFolderValidityResult(reason);
                    return false;
                }
            }
            return true;
        }


        private bool ValidatePathWritePermissions()
        {
            var path = _directory.FullName;
            var hasAccess = PathEx.HasWriteAccessToFolder(path);

            if (!hasAccess)
            {
                // For now anything that's not under the user's control is considered invalid.
                Result = new MinecraftLauncherFolderValidityResult(MinecraftLauncherFolderValidityCode.NoWritePermissions, _directory.FullName);
            }

            return hasAccess;
        }

        private List<KeyValuePair<string, MinecraftLauncherFolderValidityCode>> CreateFolderValidationList()
        {
            return new List<KeyValuePair<string, MinecraftLauncherFolderValidityCode>>
            {
                new KeyValuePair<string, MinecraftLauncherFolderValidityCode>("onedrive", MinecraftLauncherFolderValidityCode.InvalidOneDrive),
                new KeyValuePair<string, MinecraftLauncherFolderValidityCode>(".minecraft", MinecraftLauncherFolderValidityCode.InvalidVanillaMinecraftPath),
            };
        }

        private List<KeyValuePair<string, MinecraftLauncherFolderValidityCode>> CreateForbiddenPathsList()
        {
            var forbiddenPathsList = new List<KeyValuePair<string, MinecraftLauncherFolderValidityCode>>();
            // A blank setting or a directory that does not exist adds nothing to the list.
            if (!string.IsNullOrWhiteSpace(_settingsRepository.AppProperties?.AppInstallPath) &&
                System.IO.Directory.Exists(_settingsRepository.AppProperties?.AppInstallPath))
            {
                // Lowercased to match the lowercased path it is compared with.
                forbiddenPathsList.Add(new KeyValuePair<string, MinecraftLauncherFolderValidityCode>(_settingsRepository.AppProperties.AppInstallPath?.ToLower(), MinecraftLauncherFolderValidityCode.InvalidAppInstallPath));
            }

            return forbiddenPathsList;
        }

        /// <summary>
        /// Retrieves a list of invalid characters for the current OS
        /// </summary>
        private char[] GetPlatformInvalidPathChars()
        {
            // Runtime invalid characters plus this class's extra set; Windows also forbids ';'.
            var invalidPathChars = Path.GetInvalidPathChars().Concat(_invalidMinecraftPathChars).ToArray();
            if (_platformResolver.IsWindows())
                return invalidPathChars.Concat(new[] { ';' }).ToArray();

            return invalidPathChars;
        }

        private void PrintLogOnError()
        {
            // Valid results are not logged.
            if (Result.Code == MinecraftLauncherFolderValidityCode.Valid) return;

            _logger.Error($"Invalid {nameof(Minecraft)} folder found: {Result.Code}");
        }
    }
}
