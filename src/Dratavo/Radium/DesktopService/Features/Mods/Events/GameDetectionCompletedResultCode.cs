/*
 * Result codes for game detection: zero means success, and the nonzero values are scan errors.
 */
namespace Dratavo.Radium.DesktopService.Features.Mods.Events
{
    public enum GameDetectionCompletedResultCode
    {
        Success = 0,
        ErrorScanningVolume = 1,
        ErrorScanningDirectory = 2
    }
}
