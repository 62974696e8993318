using System;

namespace Dratavo.Plugin
{
    /// <summary>
    /// Marks a handler method as not available on a platform, with the reason.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method, AllowMultiple = true)]
    internal sealed class ExcludeFromPlatformAttribute : Attribute
    {
        public ExcludeFromPlatformAttribute(NativePlatform platform, ExclusionReason reason)
        {
            Platform = platform;
            Reason = reason;
        }

        public NativePlatform Platform { get; }

        public ExclusionReason Reason { get; }
    }
}
