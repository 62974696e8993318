using System;

namespace Dratavo.Radium
{
    /// <summary>
    /// Enum for switching the Radium execution state. This does not correspond to developer settings.
    /// </summary>
    public enum DevMode
    {
        /// <summary>
        /// None is member 0, so it is the value when no mode is set.
        /// </summary>
        None,
        Debug,
        DebugBrk
    }
}
