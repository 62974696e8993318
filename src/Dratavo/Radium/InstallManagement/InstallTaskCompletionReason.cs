namespace Dratavo.Radium.InstallManagement
{
    /// <summary>
    /// Reasons that an install load task completes.
    /// </summary>
    public enum InstallTaskCompletionReason : int
    {
        Successful = 1,
        Error = 2,
        Cancelled = 99
    }
}
