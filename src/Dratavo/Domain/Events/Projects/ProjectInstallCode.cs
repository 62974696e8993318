/*
 * Result codes for a project install, covering failure, plain success and success cases with
 * missing dependency files.
 */
namespace Dratavo.Domain.Events.Projects {
    public enum ProjectInstallCode {
        Failed,
        FailedMissingDependencyFiles,
        SuccessMissingDependencyFiles,
        Success,
        SuccessSkipWorkingCopy
    }
}
