/*
 * Decides whether a directory is acceptable by running four path checks in a fixed order, keeping
 * the first failure as a result code, or Valid when all pass. The constructor stores the
 * directory, runs the checks, then logs any code other than Valid. Each check sets Result before
 * returning false, which stops the chain. If anything throws, Create logs it and returns an
 * instance whose code is Unknown.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Dratavo.Common.IO;
using Dratavo.Logging;
using Dratavo.Radium.Minecraft.Models;

namespace Dratavo.Radium.Minecraft.Launcher
{
    public class LauncherFolderValidityCheck
    {
        private static readonly LogCategory _logger = new LogCategory(typeof(LauncherFolderValidityCheck).Name);

        private DirectoryInfo _directory;

        /// <summary>
        /// Always set once Create returns, whether by a failing check, by the Valid step or by
        /// CreateUnknown.
        /// </summary>
        public MinecraftLauncherFolderValidityResult Result { get; private set; }

        /// <summary>
        /// A null directory, for example, throws at its first use in ValidateRootDrives and ends up
        /// as an Unknown result.
        /// </summary>
        public static LauncherFolderValidityCheck Create(DirectoryInfo directory)
        {
            try
            {
                return new LauncherFolderValidityCheck(directory);
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Minecraft launcher folder validity check failed.");
                return CreateUnknown();
            }
        }

        private static LauncherFolderValidityCheck CreateUnknown()
        {
            return new LauncherFolderValidityCheck()
            {
                Result = new MinecraftLauncherFolderValidityResult(MinecraftLauncherFolderValidityCode.Unknown)
            };
        }

        private LauncherFolderValidityCheck(DirectoryInfo directory)
        {
            _directory = directory;
            // Checks must run first because PrintLogOnError reads Result.Code.
            PerformValidations();
            PrintLogOnError();
        }

        private LauncherFolderValidityCheck()
        {
        }

        private void PerformValidations()
        {
            // Order decides which code wins when several checks would fail, since later checks are
            // not run once one fails.
            var validations = new List<Func<bool>>()
            {
                ValidateRootDrives,
                ValidateUnicodeChar,
                ValidatePathChars,
                ValidateFolderNames
            };

            foreach (var validation in validations)
            {
                if (!validation())
                {
                    return;
                }
            }

            Result = new MinecraftLauncherFolderValidityResult(MinecraftLauncherFolderValidityCode.Valid);
        }

        private bool ValidateRootDrives()
        {
            // Parent is null only at a root such as C:\, so a drive root is rejected with the full
            // path as Info.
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
            for (var i = 0; i < path.Length; i++)
            {
                var curChar = path[i];
                // Rejects any UTF-16 code unit above 255: 'é' (233) passes, 'Ж' (1046) fails and
                // Info is that character; characters outside the basic plane arrive as surrogate
                // units, which are also above 255.
                if (curChar > 255)
                {
                    Result = new MinecraftLauncherFolderValidityResult(MinecraftLauncherFolderValidityCode.InvalidHasUnicodeChars, curChar.ToString());
                    return false;
                }
            }

            return true;
        }

        private bool ValidatePathChars()
        {
            // The invalid set comes from the runtime and differs by platform; the first such
            // character found becomes Info.
            var badChars = Path.GetInvalidPathChars();
            var path = _directory.FullName;
            for (var i = 0; i < path.Length; i++)
            {
                var curChar = path[i];
                if (badChars.Contains(curChar))
                {
                    Result = new MinecraftLauncherFolderValidityResult(MinecraftLauncherFolderValidityCode.InvalidBadPathChars, curChar.ToString());
                    return false;
                }
            }

            return true;
        }

        private bool ValidateFolderNames()
        {
            var validationList = CreateFolderValidationList();
            // Both sides are lowercase, so matching ignores case, and it is a substring test:
            // C:\Users\me\OneDrive\Games matches onedrive, and list order means a path containing
            // both onedrive and .minecraft reports InvalidOneDrive.
            var pathLowerCase = _directory.FullName.ToLower();
            foreach (var kvp in validationList)
            {
                var keyword = kvp.Key;
                if (pathLowerCase.Contains(keyword))
                {
                    var code = kvp.Value;
                    Result = new MinecraftLauncherFolderValidityResult(code);
                    return false;
                }
            }

            return true;
        }

        private bool ValidatePathWritePermissions()
        {
            var hasWritePermission = PathEx.HasWriteAccessToFolder(_directory.FullName);
            if (!hasWritePermission)
            {
                Result = new MinecraftLauncherFolderValidityResult(MinecraftLauncherFolderValidityCode.NoWritePermissions, _directory.FullName);
            }

            return hasWritePermission;
        }

        /// <summary>
        /// A list keeps entries in check order; it is rebuilt per call, so the desktop path is read
        /// fresh.
        /// </summary>
        private List<KeyValuePair<string, MinecraftLauncherFolderValidityCode>> CreateFolderValidationList()
        {
            var folderValidationList = new List<KeyValuePair<string, MinecraftLauncherFolderValidityCode>>
            {
                new KeyValuePair<string, MinecraftLauncherFolderValidityCode>("onedrive", MinecraftLauncherFolderValidityCode.InvalidOneDrive),
                new KeyValuePair<string, MinecraftLauncherFolderValidityCode>(".minecraft", MinecraftLauncherFolderValidityCode.InvalidVanillaMinecraftPath)
            };

            TryAddingDesktopFolder(folderValidationList);

            return folderValidationList;
        }

        private void TryAddingDesktopFolder(List<KeyValuePair<string, MinecraftLauncherFolderValidityCode>> folderValidationList)
        {
            var desktopFolderLowerCase = GetLowercaseDesktopFolder();
            // Skipping an empty value matters: an empty keyword would match every path, since
            // Contains("") is true.
            if (string.IsNullOrEmpty(desktopFolderLowerCase))
            {
                return;
            }

            folderValidationList.Add(new KeyValuePair<string, MinecraftLauncherFolderValidityCode>(desktopFolderLowerCase, MinecraftLauncherFolderValidityCode.InvalidDesktopFolder));
        }

        private string GetLowercaseDesktopFolder()
        {
            // GetFolderPath gives an empty string when the folder is unavailable; otherwise the
            // desktop and everything under it match as substrings.
            var desktopFolder = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
            if (string.IsNullOrEmpty(desktopFolder))
            {
                return null;
            }

            return desktopFolder.ToLower();
        }

        private void PrintLogOnError()
        {
            // Only the code is logged; Info is not included.
            if (Result.Code == MinecraftLauncherFolderValidityCode.Valid)
            {
                return;
            }

            _logger.Error("Invalid Minecraft folder found: " + Result.Code.ToString());
        }
    }
}
