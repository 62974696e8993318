// Stand-in for the macOS UI framework's AppKit (a host program that is not here): only the
// members that Dratavo.Radium.Mac calls. There is no macOS UI to start on this machine.
using System;

namespace AppKit
{
    public static class NSApplication
    {
        public static void Init()
        {
        }

        /// <summary>
        /// The real framework runs the UI loop here; with no macOS UI this says so and returns.
        /// </summary>
        public static void Main(string[] args)
        {
            Console.Error.WriteLine("The macOS UI framework is not available on this machine.");
        }
    }
}
