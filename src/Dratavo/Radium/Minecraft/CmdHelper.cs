/*
 * Detects whether cmd.exe has an AutoRun command set in the registry, checking the current-user
 * and local-machine Command Processor keys separately and logging a warning for each hive where
 * one is set.
 */
using Dratavo.Logging;
using Microsoft.Win32;

namespace Dratavo.Radium.Minecraft
{
    /// <summary>
    /// Win32 dos command line utility class library
    /// </summary>
    internal class CmdHelper
    {
        /// <summary>
        /// Relative to the hive root, so the same path is opened under both the current-user and
        /// local-machine hives.
        /// </summary>
        private static readonly string kCommandProcessorRegKey = @"Software\Microsoft\Command Processor";
        private static readonly string kRegValAutoRun = @"AutoRun";
        
            /// <summary>
            /// Determines whether [is cmd autorun].
            /// </summary>
            /// <returns> true if command autorun exists for current user or local machine </returns>
        public static bool IsCmdAutorun()
        {
            try
            {
            // Both hives are read before any logging, so a machine with both set logs two
            // warnings; any exception, such as a non-string AutoRun value failing the cast, is
            // logged and reported as false.
            var userAutoRunExists = CheckCmdProcessorAutoRunExists(
                        Registry.CurrentUser.OpenSubKey( kCommandProcessorRegKey, false ) );
            var localMachineAutorunExists = CheckCmdProcessorAutoRunExists(
                        Registry.LocalMachine.OpenSubKey( kCommandProcessorRegKey, false ) );

                if ( userAutoRunExists )
                {
                    Logger.Warn( $@"CMD Autorun exists for current user" );
                }
                if ( localMachineAutorunExists )
                {
                    Logger.Warn( $@"CMD Autorun exists for local machine" );
                }

                return userAutoRunExists | localMachineAutorunExists;
            }
            catch ( System.Exception e )
            {
                Logger.Error( $@"Failed to check CMD AutoRun", e );
            }
            return false;
        }

        /// <summary>
        /// Opens nothing itself; DeleteValue needs a key opened writable. Returns true only when a
        /// non-empty AutoRun value was found and removed.
        /// </summary>
        private static bool TryFixCmdProcessorAutoRun( RegistryKey regKey )
        {
            if (regKey == null)
            {
                return false;
            }

            var value = regKey.GetValue( kRegValAutoRun );
            if (string.IsNullOrEmpty( (string)value ))
            {
                return false;
            }
            regKey.DeleteValue( kRegValAutoRun );
            return true;
        }

        /// <summary>
        /// Check if autorun for cmd.exe process exists using registry values
        /// </summary>
        /// <param name="regKey"></param>
        /// <returns></returns>
        private static bool CheckCmdProcessorAutoRunExists( RegistryKey regKey )
        {
            // OpenSubKey returns null for an absent key, which counts as no AutoRun; an empty
            // string value is treated like a missing one.
            if ( regKey == null )
            {
                return false;
            }

            var value = regKey.GetValue( kRegValAutoRun );
            return !string.IsNullOrEmpty( (string)value );
        }
    }
}
