/*
 * Decides whether a directory is acceptable as a Minecraft launcher folder and records the verdict
 * in Result as a code plus optional detail. Create runs the checks inside the constructor, which
 * stops at the first failing rule and logs any result that is not Valid. If anything throws,
 * Create logs the exception and returns an instance whose Result is Unknown. The checks run in a
 * fixed order: not a drive root, no character above 255, no invalid path character, then no listed
 * substring in the lowercased full path.
 */
using Dratavo.Logging;
using Dratavo.Radium.Minecraft.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

namespace Dratavo.Radium.Minecraft.Utility
{
	public class LauncherFolderValidityCheck
	{
		private static readonly LogCategory _logger = new LogCategory(typeof(LauncherFolderValidityCheck).Name);

		/// <summary>
		/// Set once per instance: by the first failing check, by PerformValidations when all checks
		/// pass, or by CreateUnknown.
		/// </summary>
		public MinecraftLauncherFolderValidityResult Result { get; private set; }

		private DirectoryInfo _directory;

		/// <summary>
		/// Never returns null; an exception during checking, such as a null directory failing at
		/// its Parent lookup, turns into an Unknown result.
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

		/// <summary>
		/// Uses the parameterless constructor, which skips validation and logging, so Result must
		/// be set here.
		/// </summary>
		private static LauncherFolderValidityCheck CreateUnknown()
		{
			return new LauncherFolderValidityCheck
			{
				Result = new MinecraftLauncherFolderValidityResult(MinecraftLauncherFolderValidityCode.Unknown, null)
			};
		}

		/// <summary>
		/// Validation must finish before logging, because PrintLogOnError reads Result.Code.
		/// </summary>
		private LauncherFolderValidityCheck(DirectoryInfo directory)
		{
			_directory = directory;
			PerformValidations();
			PrintLogOnError();
		}

		private LauncherFolderValidityCheck()
		{
		}

		private void PerformValidations()
		{
			// Order decides the reported code; a path under the Desktop that also holds a
			// character above 255 reports InvalidHasUnicodeChars, not InvalidDesktopFolder.
			var validationChecks = new List<Func<bool>>()
			{
				() => ValidateRootDrives(),
				() => ValidateUnicodeChar(),
				() => ValidatePathChars(),
				() => ValidateFolderNames()
			};

			foreach (var validationCheck in validationChecks)
			{
				if (!validationCheck())
				{
					return;
				}
			}

			// Reached only when every check returned true.
			Result = new MinecraftLauncherFolderValidityResult(MinecraftLauncherFolderValidityCode.Valid, null);
		}

		private bool ValidateRootDrives()
		{
			// A null Parent means the directory is a root, such as C:\ on Windows.
			if (_directory.Parent == null)
			{
				Result = new MinecraftLauncherFolderValidityResult(MinecraftLauncherFolderValidityCode.InvalidRootDrive, _directory.FullName);
				return false;
			}

			return true;
		}

		private bool ValidateUnicodeChar()
		{
			string path = _directory.FullName;
			for (int i = 0; i < path.Length; i++)
			{
				char c = path[i];
				// Anything outside 0-255 fails and the character itself becomes the detail; 'é'
				// (233) passes but 'ł' (322) fails.
				if (c > 255)
				{
					Result = new MinecraftLauncherFolderValidityResult(MinecraftLauncherFolderValidityCode.InvalidHasUnicodeChars, $"{c}");
					return false;
				}
			}

			return true;
		}

		private bool ValidatePathChars()
		{
			// The set returned depends on the platform; the first matching character is reported
			// as detail.
			var invalidPathChars = Path.GetInvalidPathChars();
			string path = _directory.FullName;
			for (int i = 0; i < path.Length; i++)
			{
				char c = path[i];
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
			var folderValidationList = CreateFolderValidationList();
			// Lowercasing makes each substring match case-insensitive, which is why the list
			// entries and the desktop path are lowercase too.
			string folder = _directory.FullName.ToLower();
			foreach (var folderValidation in folderValidationList)
			{
				string folderNameShouldNotContain = folderValidation.Key;
				// A plain substring test: c:\games\onedrive-backup matches "onedrive", and any
				// folder inside the desktop matches the desktop entry.
				if (folder.Contains(folderNameShouldNotContain))
				{
					var code = folderValidation.Value;
					// These failures carry no detail, unlike the character checks.
					Result = new MinecraftLauncherFolderValidityResult(code, null);
					return false;
				}
			}

			return true;
		}

		private List<KeyValuePair<string, MinecraftLauncherFolderValidityCode>> CreateFolderValidationList()
		{
			var folderValidationList = new List<KeyValuePair<string, MinecraftLauncherFolderValidityCode>>()
			{
				new KeyValuePair<string, MinecraftLauncherFolderValidityCode>("onedrive", MinecraftLauncherFolderValidityCode.InvalidOneDrive),
				new KeyValuePair<string, MinecraftLauncherFolderValidityCode>(".minecraft", MinecraftLauncherFolderValidityCode.InvalidVanillaMinecraftPath),
			};

			// The desktop entry goes last, so a desktop path that also contains "onedrive" reports
			// InvalidOneDrive.
			TryAddingDesktopFolder(folderValidationList);
			return folderValidationList;
		}

		private void TryAddingDesktopFolder(List<KeyValuePair<string, MinecraftLauncherFolderValidityCode>> folderValidationList)
		{
			string lowercaseDesktopFolder = GetLowercaseDesktopFolder();
			// When no desktop folder is known, no desktop rule is added, and the other two rules
			// still apply.
			if (string.IsNullOrEmpty(lowercaseDesktopFolder))
			{
				return;
			}

			folderValidationList.Add(new KeyValuePair<string, MinecraftLauncherFolderValidityCode>(lowercaseDesktopFolder, MinecraftLauncherFolderValidityCode.InvalidDesktopFolder));
		}

		private string GetLowercaseDesktopFolder()
		{
			// An empty result here means no desktop path is available.
			string desktopFolder = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
			if (string.IsNullOrEmpty(desktopFolder))
			{
				return null;
			}

			return desktopFolder.ToLower();
		}

		private void PrintLogOnError()
		{
			// Valid results are silent. Failures from the checks are logged here, while Create
			// logs the Unknown case on its own.
			if (Result.Code == MinecraftLauncherFolderValidityCode.Valid)
			{
				return;
			}
			
			_logger.Error($"Invalid Minecraft folder found: {Result.Code.ToString()}");
		}
	}
}
