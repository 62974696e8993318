/*
 * Project install outcome codes numbered zero to four, so default(ProjectInstallCode) is Failed.
 */
namespace Dratavo.Domain.Events.Mods
{
    public enum ProjectInstallCode
    {
        Failed = 0,
        FailedMissingDependencyFiles = 1,
        SuccessMissingDependencyFiles = 2,
        Success = 3,
        SuccessSkipWorkingCopy = 4
    }
}
