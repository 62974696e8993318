/*
 * Declares three operating-system checks, which PlatformService answers from the runtime's
 * reported platform.
 */
namespace Dratavo.Common.Platform
{
    public interface IPlatformService
    {
        bool IsMacOS { get; }

        bool IsWindowsOS { get; }
        
        bool IsUnixOS { get; }
    }
}
