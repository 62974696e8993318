/*
 * Decides whether a mod file already on disk can be reused as the source for a modpack file. The
 * file id must appear in the manifest's id list, and the file on disk must pass hash verification
 * against the project file's hashes. The path is tried as given and then with a ".disabled"
 * suffix, and the first verified path is returned. Otherwise the result is null.
 */
using Dratavo.Common.IO;
using Dratavo.Domain.Projects.Files;
using Dratavo.Domain.Projects.Files.Integrity;
using Dratavo.Logging;
using Dratavo.Radium.Minecraft;
using System.Collections.Generic;
using System.Linq;

namespace Dratavo.Games.Minecraft
{
	internal class InstallModpackService : IInstallModpackService
	{
		private readonly ILogger _logger;
		private readonly IModFileVerificationService _modFileVerificationService;

		public InstallModpackService(
			ILogger logger, 
			IModFileVerificationService modFileVerificationService
			)
		{
			_logger = logger;
			_modFileVerificationService = modFileVerificationService;
		}
		
		public string ResolveLocalModSourcePath(string localSourceFilePath, IEnumerable<int> manifestFileIdList, int fileId, ProjectFile addonFile)
		{
			// When the list is null, the ?. expression yields null, which is not true. So a
			// missing list rejects every file, exactly as an id absent from the list does.
			if (manifestFileIdList?.Contains(fileId) != true)
			{
				_logger.Info($"{addonFile.FileName} - ({addonFile.ProjectId}/{addonFile.Id}) is not in the current Manifest mod file id list");
				return null;
			}

			if (string.IsNullOrEmpty(localSourceFilePath))
			{
				return null;
			}

			FileHashes fileHashes = new FileHashes(addonFile.Hashes);

			if (_modFileVerificationService.VerifyFile(localSourceFilePath, fileHashes) == VerificationStatus.Verified)
			{
				return localSourceFilePath;
			}

			// we want to also check disabled mods
			string localDisabledSourcePath = $"{localSourceFilePath}.disabled";

			// Example: if mods/a.jar fails verification, mods/a.jar.disabled is checked next and
			// returned when it verifies.
			if (_modFileVerificationService.VerifyFile(localDisabledSourcePath, fileHashes) == VerificationStatus.Verified)
			{
				return localDisabledSourcePath;
			}

			return null;
		}
	}
}
