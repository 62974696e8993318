/*
 * Processes fingerprint matches for a game instance and returns a boolean outcome.
 */
using System.Threading.Tasks;

namespace Dratavo.Radium.Mods.Fingerprinting
{
    public interface IFingerprintService
    {
        Task<bool> ProcessMatchesAsync(IGameInstance gameInstance);
    }
}
