/*
 * Looks up the top-level window under a screen point through user32, reads its owning process and
 * title, and classifies it. It reports the window as active when it is the foreground window. No
 * state is kept between calls.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Text;

namespace Dratavo.Platform.Adapter.ForegroundDetection
{
    /// <summary>
    /// On Windows, finds the top-level window at the point: this process's window is Client, another
    /// process's Other, and the window is active when it is the foreground one.
    /// Without the Windows window manager nothing is found (Unknown, not active).
    /// </summary>
    public class ForegroundWindowDetector : IForegroundWindowDetector
    {
        /// <summary>
        /// Makes GetAncestor return the top-level window, so a point over a child control counts as
        /// its whole window.
        /// </summary>
        private const uint GA_ROOT = 2;

        [StructLayout(LayoutKind.Sequential)]
        private struct POINT
        {
            public int X;
            public int Y;
        }

        [DllImport("user32.dll")]
        private static extern IntPtr WindowFromPoint(POINT point);

        [DllImport("user32.dll")]
        private static extern IntPtr GetAncestor(IntPtr hwnd, uint flags);

        [DllImport("user32.dll")]
        private static extern IntPtr GetForegroundWindow();

        [DllImport("user32.dll")]
        private static extern uint GetWindowThreadProcessId(IntPtr hwnd, out uint processId);

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        private static extern int GetWindowText(IntPtr hwnd, StringBuilder text, int maxCount);

        public ForegroundWindowDetectionResult Detect(int x, int y)
        {
            // Returns before any user32 call, because that library exists only on Windows.
            if (!RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                return new ForegroundWindowDetectionResult(false, WindowForegroundType.Unknown, null);
            }

            var window = WindowFromPoint(new POINT { X = x, Y = y });
            // A zero handle means there is no window at the point.
            if (window == IntPtr.Zero)
            {
                return new ForegroundWindowDetectionResult(false, WindowForegroundType.Unknown, null);
            }

            var root = GetAncestor(window, GA_ROOT);
            GetWindowThreadProcessId(root, out var processId);
            var title = new StringBuilder(256);
            // The return value is ignored; titles longer than 255 characters are cut off, since
            // maxCount includes the terminator.
            GetWindowText(root, title, title.Capacity);

            // Game is never chosen here; the only result is our own process (Client) or any other
            // process (Other).
            var type = processId == (uint)Process.GetCurrentProcess().Id ? WindowForegroundType.Client : WindowForegroundType.Other;
            return new ForegroundWindowDetectionResult(root == GetForegroundWindow(), type, title.ToString());
        }
    }
}
