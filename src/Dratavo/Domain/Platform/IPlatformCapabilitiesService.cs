namespace Dratavo.Domain.Platform
{
    /// <summary>
    /// Checks whether a capability is available on the current operating system
    /// and run-time environment.
    /// </summary>
    public interface IPlatformCapabilitiesService
    {
        /// <summary>
        /// Check whether a capability is available on the current platform.
        /// </summary>
        /// <param name="capability">A capability</param>
        /// <returns>True if it is available, false if it is not.</returns>
        bool HasCapability(PlatformCapability capability);
    }
}
