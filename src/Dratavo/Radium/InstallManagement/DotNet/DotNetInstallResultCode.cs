using Dratavo.Radium.InstallManagement.Visitors;

namespace Dratavo.Radium.InstallManagement.DotNet
{
    /// <summary>
    /// The result code for downloading & installing the dot net dependency
    /// </summary>
    public enum DotNetInstallResultCode
    {
        /// <summary>
        /// We were unable to download & install .net
        /// </summary>
        Failed,

        /// <summary>
        /// We sucessfully downloaded & installed the dependency
        /// </summary>
        Success,

        /// <summary>
        /// We installed the dependency, but are requesting a restart to take effect
        /// </summary>
        SuccessRestartRequested,

        /// <summary>
        /// Failed to download the component from the given URL
        /// </summary>
        FailedDownload,

        /// <summary>
        /// Failed to launch the dot net installer package
        /// </summary>
        FailedInstallExecute,

        /// <summary>
        /// The dot net installer timed out while executing
        /// </summary>
        FailedInstallTimeout,

        /// <summary>
        /// Failed to get an exit code from the installer
        /// </summary>
        FailedInstallGettingExitCode,

        /// <summary>
        /// The dot net installer returned with a failed exit code
        /// </summary>
        FailedInstallExitCode,

        /// <summary>
        /// The user has elected to cancel the install task
        /// </summary>
        Cancelled
    }
}
