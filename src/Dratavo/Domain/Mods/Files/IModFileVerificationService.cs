/*
 * Checks a file on disk against a ModFile and reports a VerificationStatus.
 */
using Dratavo.TechService.Mods.Files.Integrity;

namespace Dratavo.Domain.Mods.Files
{
    public interface IModFileVerificationService
    {
        VerificationStatus VerifyFile(string filePath, ModFile modFile);
    }
}
