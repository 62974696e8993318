namespace Dratavo.Radium.InstallManagement.Cmod2
{
    /// <summary>
    /// Final result of package installation.
    /// </summary>
    public enum EPackageInstallState
    {
        /// <summary>
        /// Install succeeded.
        /// </summary>
        Successful,
        /// <summary>
        /// Failed to install.
        /// </summary>
        Failed,
        /// <summary>
        /// Installation cancelled.
        /// </summary>
        Cancelled
    }
}
