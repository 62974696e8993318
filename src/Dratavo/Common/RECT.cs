using System.Runtime.InteropServices;

namespace Dratavo.Common
{
    // Structure with information about the location of a window
    // ReSharper disable InconsistentNaming
    [StructLayout( LayoutKind.Sequential )]
    public struct RECT
    // ReSharper restore InconsistentNaming
    {
        /// <summary>
        /// Specifies the x-coordinate of the upper-left corner of the window.
        /// </summary>
        public int Left;

        /// <summary>
        /// Specifies the y-coordinate of the upper-left corner of the window.
        /// </summary>
        public int Top;

        /// <summary>
        /// Specifies the x-coordinate of the lower-right corner of the window.
        /// </summary>
        public int Right;

        /// <summary>
        /// Specifies the y-coordinate of the lower-right corner of the window.
        /// </summary>
        public int Bottom;
    }
}
