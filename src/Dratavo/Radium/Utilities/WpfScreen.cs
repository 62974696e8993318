/*
 * Wraps WinForms monitor data in objects whose rectangles are WPF Rect values, and offers static
 * lookups by window, by rectangle, for the primary monitor, or by device name. Each lookup scans
 * Screen.AllScreens and copies the matching entry through the private constructor. When nothing
 * matches, it falls back to the primary screen or to a synthetic "DESKTOP" entry built from
 * SystemParameters. Instances are plain mutable property holders, and HasFullScreenWindow uses
 * Win32 calls to test the foreground window against this instance's Bounds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Interop;
using Dratavo.Logging;

namespace Dratavo.Radium.Utilities
{
    /// <summary>
    /// Represents a single monitor or a collection of all monitors in the system.
    /// </summary>
    public sealed class WpfScreen
    {
        [DllImport("User32.dll")]
        private static extern IntPtr GetForegroundWindow();

        [DllImport("User32.dll", SetLastError = true)]
        private static extern bool GetWindowRect(IntPtr hWnd, out RadiumApp.RECT lpRect);

        [DllImport("User32.dll", SetLastError = true)]
        private static extern int GetWindowLong(IntPtr hWnd, int nIndex);

        public WpfScreen()
        {
        }

        /// <summary>
        /// Copies the System.Drawing rectangles into WPF Rect values field by field. DeviceId and
        /// FriendlyName are left null here, so ToString prints empty brackets for screens built
        /// this way.
        /// </summary>
        private WpfScreen(Screen screen)
        {
            DeviceName = screen.DeviceName;
            Bounds = new Rect(screen.Bounds.X, screen.Bounds.Y, screen.Bounds.Width, screen.Bounds.Height);
            WorkingArea = new Rect(screen.WorkingArea.X, screen.WorkingArea.Y, screen.WorkingArea.Width, screen.WorkingArea.Height);
            IsPrimary = screen.Primary;
        }

        public static List<WpfScreen> GetAll()
        {
            List<WpfScreen> screens = new List<WpfScreen>();
            foreach (Screen screen in System.Windows.Forms.Screen.AllScreens)
            {
                screens.Add(new WpfScreen(screen));
            }

            // Keeps the result from ever being empty: if no monitors are reported, the single
            // desktop fallback is returned instead.
            if (screens.Count <= 0)
            {
                screens.Add(GetDesktop());
            }

            return screens;
        }

        public static WpfScreen GetNearest(Window window)
        {
            // A window that has no HwndSource yet yields null, and the method then returns the
            // primary screen.
            var source = (HwndSource)HwndSource.FromVisual(window);
            if (source != null)
            {
                var affectedScreen = Screen.FromHandle(source.Handle);

                // Matches by DeviceName against a fresh AllScreens enumeration. If no entry has
                // that name, control falls through to GetPrimary.
                foreach (Screen screen in System.Windows.Forms.Screen.AllScreens)
                {
                    if (screen.DeviceName == affectedScreen.DeviceName)
                    {
                        return new WpfScreen(screen);
                    }
                }
            }

            return GetPrimary();
        }

        public static WpfScreen GetNearest(Rect rect)
        {
            // ToForms converts the WPF rect so that WinForms can pick the monitor for it. The loop
            // below then returns a copy of the AllScreens entry with the same device name.
            var affectedScreen = System.Windows.Forms.Screen.FromRectangle(rect.ToForms());

            foreach (var screen in System.Windows.Forms.Screen.AllScreens)
            {
                if (screen.DeviceName != affectedScreen.DeviceName)
                    continue;

                return new WpfScreen(screen);
            }

            return GetPrimary();
        }

        public static WpfScreen GetPrimary()
        {
            var screen = System.Windows.Forms.Screen.PrimaryScreen;
            // PrimaryScreen can be null, and in that case the synthetic desktop is returned.
            return screen != null ? new WpfScreen(screen) : GetDesktop();
        }

        public static WpfScreen GetByDeviceName(string deviceName)
        {
            foreach (Screen screen in System.Windows.Forms.Screen.AllScreens)
            {
                if (screen.DeviceName == deviceName)
                {
                    return new WpfScreen(screen);
                }
            }

            // An unknown or null name yields the synthetic desktop rather than the primary screen,
            // unlike the GetNearest overloads.
            return GetDesktop();
        }

        private static WpfScreen GetDesktop()
        {
            // Bounds start at the origin with the primary screen's size, and both Bounds and
            // WorkingArea come from SystemParameters, which reports device-independent units
            // rather than the pixel values copied from Screen.
            return new WpfScreen
            {
                DeviceName = "DESKTOP",
                Bounds = new Rect(0, 0, SystemParameters.PrimaryScreenWidth, SystemParameters.PrimaryScreenHeight),
                WorkingArea = SystemParameters.WorkArea,
                IsPrimary = true,
                DeviceId = "",
                FriendlyName = "DESKTOP"
            };
        }

        private string deviceName;
        public string DeviceName
        {
            get { return deviceName; }
            set { deviceName = value; }
        }

        private Rect bounds;
        public Rect Bounds
        {
            get { return bounds; }
            set { bounds = value; }
        }

        private Rect workingArea;
        public Rect WorkingArea
        {
            get { return workingArea; }
            set { workingArea = value; }
        }

        private bool isPrimary = false;
        public bool IsPrimary
        {
            get { return isPrimary; }
            set { isPrimary = value; }
        }
        
        private string deviceId;
        public string DeviceId
        {
            get { return deviceId; }
            set { deviceId = value; }
        }
        
        private string friendlyName;
        public string FriendlyName
        {
            get { return friendlyName; }
            set { friendlyName = value; }
        }

        public override string ToString()
        {
            return string.Format("[{0}] {1}: {2}{3}", FriendlyName, DeviceName, Bounds, IsPrimary ? " (Primary)" : "");
        }

        /// <summary>
        /// Every check below must pass for the result to be true. Any failed Win32 call or
        /// exception returns false, and exceptions are logged first.
        /// </summary>
        public bool HasFullScreenWindow()
        {
            try
            {
                var foregroundWindow = GetForegroundWindow();
                if(foregroundWindow == IntPtr.Zero)
                {
                    return false;
                }

                RadiumApp.RECT foregroundWindowPosition;
                if(!GetWindowRect(foregroundWindow, out foregroundWindowPosition))
                {
                    return false;
                }
                
                var foregroundWindowWpfRect = foregroundWindowPosition.ToWpf();
                // Rect.Contains includes the edges, so a window at (0,0,1920,1080) on a screen of
                // the same bounds passes, while a window at (8,8,1920,1080) fails.
                if(!foregroundWindowWpfRect.Contains(Bounds))
                {
                    return false;
                }

                var styleLong = GetWindowLong(foregroundWindow, -16 /* GWL_STYLE */);
                // If any bit of this mask is set in the window style, the window is not treated as
                // full screen.
                if((styleLong & 0x440000) != 0)
                {
                    return false;
                }

                var exStyle = GetWindowLong(foregroundWindow, -20 /* GWL_EXSTYLE */);
                // The extended style is tested the same way; any bit of this mask being set
                // rejects the window.
                if ((exStyle & 0x180) != 0)
                {
                    return false;
                }

                return true;
            }
            catch(Exception ex)
            {
                Logger.Error(ex);
                return false;
            }
        }
    }
}
