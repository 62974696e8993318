/*
 * Converts fingerprint data between server contract and domain types: match results and fuzzy
 * matches into domain form, folder fingerprints into server contract form.
 */
using System.Collections.Generic;
using Dratavo.Domain.Projects.Files.Fingerprint;

namespace Dratavo.TechService.Mappers {
	public interface IFingerprintsMapper {
		FingerprintMatchResult MapToFingerprintMatchResult(Dratavo.Server.Contract.Mods.Fingerprint.FingerprintMatchResult fingerprints);
		List<FuzzyMatch> MapToFingerprintFuzzyMatchesList(Dratavo.Server.Contract.Mods.Fingerprint.FuzzyMatchesList data);
		IEnumerable<Dratavo.Server.Contract.Mods.Fingerprint.FolderFingerprint> ToServerContractModel(IEnumerable<FolderFingerprint> folderFingerprint);
	}
}
