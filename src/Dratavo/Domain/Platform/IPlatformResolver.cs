namespace Dratavo.Domain.Platform
{
    /// <summary>
    /// Used to determine which platform the application is currently running on.
    /// </summary>
    public interface IPlatformResolver
    {
        /// <summary>
        /// True if the application is running on Windows; otherwise, false.
        /// </summary>
        /// <returns></returns>
        bool IsWindows();
        /// <summary>
        /// True if the application is running on macOS; otherwise, false.
        /// </summary>
        /// <returns></returns>
        bool IsMacOS();
        /// <summary>
        /// True if the application is running on Linux; otherwise, false.
        /// </summary>
        /// <returns></returns>
        bool IsLinux();
    }
}
