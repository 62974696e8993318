/*
 * Reads the primary display's size in pixels through the Win32 GetSystemMetrics call.
 */
using System.Runtime.InteropServices;

namespace Dratavo.Radium.Minecraft
{
    public static class SystemInfoHelper
    {
        public enum SystemMetric
        {
            SM_CXSCREEN = 0,
            SM_CYSCREEN = 1,
        }

        [DllImport( "user32.dll" )]
        private static extern int GetSystemMetrics( SystemMetric smIndex );

        /// <summary>
        /// Each read calls into user32 again, so nothing is cached and values follow resolution
        /// changes.
        /// </summary>
        public static int PrimaryScreenHeight => GetSystemMetrics( SystemMetric.SM_CYSCREEN );

        public static int PrimaryScreenWidth => GetSystemMetrics( SystemMetric.SM_CXSCREEN );
    }
}
