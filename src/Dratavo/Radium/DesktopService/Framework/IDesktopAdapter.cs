using System;

namespace Dratavo.Radium.DesktopService.Framework
{
    /// <summary>   Interface for desktop adapters. Not for direct use. </summary>
    [Obsolete("IDesktopAdapter is deprecated. Please rebuild your adapters using the new Desktop Service API.")]
    public interface IDesktopAdapter
    {
        /// <summary>   Initializes the service. This will be called after all core types have been initialized. </summary>
        void Initialize();
    }
}
