/*
 * Copies each installed module's config.json from the instance's "mods" folder into the "mods"
 * folder of the export target. The source folder gets the ".disabled " prefix when the project is
 * disabled, but the target always uses the plain module folder name. Both paths must resolve
 * inside their respective mods directory. A missing file, a path outside that directory, or a
 * failed copy is skipped or logged, and processing moves on to the next module.
 */
using System;
using System.IO;
using System.Linq;
using Dratavo.Logging;
using Dratavo.Domain.Games;
using Dratavo.Radium.Modpacks.Export;

namespace Dratavo.Games.StardewValley.Export
{
	class ExtraOverrideFilesService : IConcreteExtraOverrideFilesService
	{
		private readonly ILogger _logger;

		public GameId GameId => GameId.StardewValley;

		/// <summary>
		/// The file names to look for inside every module folder.
		/// </summary>
		private readonly string[] ExtraOverrideFiles = new string[] { "config.json" };

		public ExtraOverrideFilesService(ILogger logger)
		{
			_logger = logger;
		}
		
		public void CopyExtraOverrides(CopyExtraOverridesOperation copyExtraOverridesOperation)
		{
			foreach(string filename in ExtraOverrideFiles)
			{
				CopyExtraOverrideFile(copyExtraOverridesOperation, filename);
			}

		}

		private void CopyExtraOverrideFile(CopyExtraOverridesOperation copyExtraOverridesOperation, string fileName)
		{
			var installDir = Path.Combine(copyExtraOverridesOperation.SourcePath, "mods");
			var tempDir = Path.Combine(copyExtraOverridesOperation.TargetPath, "mods");
			foreach (var project in copyExtraOverridesOperation.Projects)
			{
				var installedFiles = project.InstalledFile;
				// Projects without an installed file or module list contribute nothing.
				if (installedFiles?.Modules == null)
				{
					continue;
				}

				foreach (var module in installedFiles.Modules)
				{
					// On disk, a disabled project's module folder carries the ".disabled " prefix.
					var sourceModName = project.GetIsEnabled() ? module.Foldername : ".disabled " + module.Foldername;
					
					var source = Path.Combine(installDir, sourceModName, fileName);
					if (File.Exists(source) == false)
					{
						continue;
					}
					if (IsWithinDirectory(source, installDir) == false)
					{
						_logger.Error("Failed to access source: " + source);
						continue;
					}
					// The target drops the prefix, so a disabled module's config is copied under
					// its normal folder name.
					var target = Path.Combine(tempDir, module.Foldername, fileName);		
					if (IsWithinDirectory(target, tempDir) == false)
					{
						_logger.Error("Failed to access target: " + target);
						continue;
					}
					CopyFileToTarget(source, target);
				}
			}
		}

		private static bool IsWithinDirectory(string path, string baseDirectory)
		{
			try
			{
				// A trailing separator is appended so that base "C:\x\mods" becomes "C:\x\mods\"
				// and "C:\x\modsOther\a" does not match. The comparison ignores case, and a path
				// that cannot be resolved yields false.
				var fullBase = Path.GetFullPath(baseDirectory)
					.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
				return Path.GetFullPath(path).StartsWith(fullBase, StringComparison.OrdinalIgnoreCase);
			}
			catch (Exception)
			{
				return false;
			}
		}

		private void CopyFileToTarget(string source, string target)
		{
			try
			{
				var fileInfo = new FileInfo(target);
				if (fileInfo.Exists == false)
				{
					// Creates the parent folder when the target does not exist yet. File.Copy then
					// overwrites any existing file.
					fileInfo.Directory?.Create();
				}

				_logger.Debug($"Copying {Path.GetFileName(source)} to {target}");
				File.Copy(source, target, true);
			}
			catch (Exception e)
			{
				// Exceptions are logged instead of thrown, so one failed copy does not stop the
				// remaining modules.
				_logger.Error($"Failed to copy file from {source} to {target}. Error: {e.Message}");
			}
		}
	}
}
