/*
 * Recognizes Minecraft mod files inside a folder named mods and describes each as
 * LocalModMetadata. Analysis runs only when the MinecraftLocalMods phasing setting is true. A
 * trailing .disabled extension marks the mod as disabled and is removed before the real extension
 * is checked against MCConstants.ModFileExtensions.
 */
using System.IO;
using System.Linq;
using Dratavo.Domain.Games;
using Dratavo.Domain.Projects.Files;
using Dratavo.Domain.Settings;
using Dratavo.Radium.Minecraft;

namespace Dratavo.Games.Minecraft
{
	internal class ModFileAnalyzer : IGameModFileAnalyzer
	{
		private readonly ISettingsRepository _settingsRepository;

		public GameId GameId => GameId.Minecraft;

		public bool SupportsTags => false;

		public ModFileAnalyzer(ISettingsRepository settingsRepository)
		{
			_settingsRepository = settingsRepository;
		}

		public ModMetadata Analyze(string path, string fullFileName)
		{
			//Mods are supported if we're at the mods folder and the setting is enabled
			if (_settingsRepository.PhasingSettings?.MinecraftLocalMods != true || !IsInModsFolder(path))
			{
				// A null PhasingSettings counts as off, since only an explicit true passes.
				return null;
			}

			// For example, "foo.jar.disabled" gives isEnabled false and modFileName "foo.jar",
			// which passes if .jar is listed, and the metadata name becomes "foo".
			bool isEnabled = !HasExtension(fullFileName, ".disabled");
			string modFileName = isEnabled
				? fullFileName
				: Path.GetFileNameWithoutExtension(fullFileName);

			if (!IsModFile(modFileName)) return null;

			return new LocalModMetadata(Path.GetFileNameWithoutExtension(modFileName), modFileName, new[] {path}, isEnabled);
		}

		private static bool IsInModsFolder(string path)
		{
			// Compares the file's parent folder name, so path is the file's own path:
			// C:\game\mods\foo.jar matches, while C:\game\mods\sub\foo.jar does not.
			return string.Equals(Path.GetFileName(Path.GetDirectoryName(path)), "mods", System.StringComparison.OrdinalIgnoreCase);
		}

		private static bool IsModFile(string fileName)
		{
			// .disabled is excluded, so "x.disabled.disabled" leaves "x.disabled" after one strip
			// and is rejected.
			return MCConstants.ModFileExtensions
				.Where(extension => extension != ".disabled")
				.Any(extension => HasExtension(fileName, extension));
		}

		private static bool HasExtension(string fileName, string extension)
		{
			return string.Equals(Path.GetExtension(fileName), extension, System.StringComparison.OrdinalIgnoreCase);
		}
	}
}
