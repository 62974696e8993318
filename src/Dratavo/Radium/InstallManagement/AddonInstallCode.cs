/*
 * Result codes for an addon install, from failure through the success variants.
 */
namespace Dratavo.Radium.InstallManagement
{
	public enum AddonInstallCode
	{
		Failed = 0,
		FailedMissingDependencyFiles = 1,
		SuccessMissingDependencyFiles = 2,
		Success = 3,
		SuccessSkipWorkingCopy = 4,
	}
}
