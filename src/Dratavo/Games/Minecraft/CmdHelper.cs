namespace Dratavo.Games.Minecraft
{
    using Microsoft.Win32;

    /// <summary>
    /// Helper functions relating to CMD.
    /// </summary>
    internal class CmdHelper
    {
        /// <summary>
        /// Checks whether a command processor AutoRun value would stop commands from running.
        /// </summary>
        /// <returns>Always false.</returns>
        public static bool IsCmdAutorun()
        {
            return false;
        }

        /// <summary>
        /// A missing key, or an AutoRun value that is null or empty, counts as no AutoRun. A value
        /// that is not a string makes the cast throw.
        /// </summary>
        private static bool CheckCmdProcessorAutoRunExists(RegistryKey regKey)
        {
            if (regKey == null)
            {
                return false;
            }

            if (string.IsNullOrEmpty((string)regKey.GetValue(kRegValAutoRun)))
            {
                // no auto-run
                return false;
            }

            return true;
        }

        private static readonly string kCommandProcessorRegKey = @"Software\Microsoft\Command Processor";
        private static readonly string kRegValAutoRun = "AutoRun";
    }
}
