using Dratavo.Radium.DesktopService.Framework;

namespace Dratavo.Radium.DesktopService.Features.Lifetime
{
    /// <summary>
    /// Provides shutdown events.
    /// </summary>
    public interface IShutdownEventProxy
    {
        /// <summary>
        /// Shuts down the Desktop Application
        /// </summary>
        void ShutdownSafely();
    }
}
