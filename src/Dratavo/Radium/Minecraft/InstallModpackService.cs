/*
 * Decides whether an already-present local file may be used in place of downloading a mod file.
 * The answer is true only when the file id appears in the manifest's id list and the verification
 * service returns Verified for that path.
 */
using System.Collections.Generic;
using System.Linq;
using Dratavo.Domain.Mods.Files;
using Dratavo.Logging;

namespace Dratavo.Radium.Minecraft
{
	class InstallModpackService : IInstallModpackService
	{
		readonly ILogger _logger;
		readonly IModFileVerificationService _modFileVerificationService;

		public InstallModpackService(ILogger logger, IModFileVerificationService modFileVerificationService)
		{
			_logger = logger;
			_modFileVerificationService = modFileVerificationService;
		}

		public bool ShouldUseModLocalSource(string localSourceFilePath, IEnumerable<int> manifestFileIdList, int fileId,
			ModFile addonFile)
		{
			// A null list is handled like a missing id: it logs and returns false. For example,
			// with a list of {10, 20}, file id 20 goes on to verification and 30 does not.
			if (manifestFileIdList != null && manifestFileIdList.Contains(fileId))
			{
				var verificationStatus = _modFileVerificationService.VerifyFile(localSourceFilePath, addonFile);

				// Any status other than Verified rejects the local source.
				return verificationStatus == global::Dratavo.TechService.Mods.Files.Integrity.VerificationStatus.Verified;
			}
			else
			{
				_logger.Info($"{addonFile.FileName} - ({addonFile.ProjectId}/{addonFile.Id}) is not in the current Manifest mod file id list", null);

				return false;
			}
		}
	}
}
