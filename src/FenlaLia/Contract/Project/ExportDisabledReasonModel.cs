/*
 * Lists the reasons an export item can be disabled.
 */
namespace FenlaLia.Contract.Project
{
	public enum ExportDisabledReasonModel
	{
		Unknown,
		CacheFolder,
	}
}
