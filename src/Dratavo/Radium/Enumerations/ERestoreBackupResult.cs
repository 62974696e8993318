/*
 * Reports a backup restore result. Successful is 0 and the default, followed by a no-change result
 * and three failure causes.
 */
namespace Dratavo.Radium.Enumerations
{
	// ==================================================

	public enum ERestoreBackupResult
	{
		Successful,
		NoChangedDetected,
		Failed,
		DestinationNotFound,
		DownloadFailed
	}

	// ==================================================
}
