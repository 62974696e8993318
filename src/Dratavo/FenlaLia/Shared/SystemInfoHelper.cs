/*
 * Exposes the primary screen's size from WPF SystemParameters, truncated to whole
 * device-independent units.
 */
using System.Windows;

namespace Dratavo.FenlaLia.Shared
{
    public static class SystemInfoHelper
    {
        public static int PrimaryScreenHeight => (int)SystemParameters.PrimaryScreenHeight;
		public static int PrimaryScreenWidth => (int)SystemParameters.PrimaryScreenWidth;
    }
}
