/*
 * Registers the running executable with the Windows shell under the current user's
 * Software\Classes hive. It registers a dratavo URL protocol whose open command launches the
 * executable, and a DratavoRatchet.bundle key that points to a "Dratavo Ratchet Installer" key
 * carrying open and ccip commands. ReplaceRegistryKeysAsync runs the protocol step first and runs
 * the file-type step only when the protocol step reports success. Each public step opens
 * Software\Classes, writes beneath it, closes it in a finally block and returns a
 * FileAssociationResult instead of throwing, reporting access denial apart from other failures.
 */
using Dratavo.Common.Extensions;
using Dratavo.Logging;
using Microsoft.Win32;
using System;
using System.Security.AccessControl;
using System.Threading.Tasks;

namespace Dratavo.Radium.Addons
{
    /// <summary>
    /// Static helpers with no fields of their own, so every call re-reads the executable path and
    /// reopens the registry.
    /// </summary>
    public static class FileRegistrationUtility
    {
        /// <summary>
        /// URL form of the scheme whose "dratavo" key RecreateProtocolRegistryKeys writes.
        /// </summary>
        public const string ProtocolPathPrefix = @"dratavo://";

        /// <summary>
        /// Returns the registry key excluding the root folder of HKCU\\
        /// </summary>
        private static RegistryKey GetRegistryLocation(bool writable)
        {
            // OpenSubKey returns null when Software\Classes does not exist, so the first call made
            // on the result then throws; callers own the returned key and must close it.
            return Registry.CurrentUser.OpenSubKey(@"Software\Classes", writable);
        }

        /// <summary>
        /// Re-creates the registry keys on a worker thread.
        /// </summary>
        public static Task<FileAssociationResult> ReplaceRegistryKeysAsync()
        {
            // The delegate turns every exception into a FileAssociationResult, so the task's value
            // carries the outcome.
            return TaskEx.TryRun(delegate
            {
                try
                {
                    Logger.Info("Rebuilding protocol registry keys...");

                    // The protocol keys go first; a failure there returns at once and the
                    // file-type keys are left untouched.
                    var outcome = RecreateRegistryKeys();
                    if (outcome == FileAssociationResult.Successful)
                    {
                        Logger.Info("Rebuilding file type registry keys...");
                        outcome = RecreateFileExtensionRegistryKeys();
                    }

                    return outcome;
                }
                catch (UnauthorizedAccessException uaex)
                {
                    // Reached only by exceptions thrown outside the inner methods' own try blocks,
                    // since those methods already convert their errors to results.
                    Logger.Error(uaex, "Failed to update registry protocol keys due to unauthorized access. User might not be admin.");
                    return FileAssociationResult.UnauthorizedAccess;
                }
                catch (Exception ex)
                {
                    Logger.Error(ex, "Failed updating the Dratavo registry protocol keys.");
                    return FileAssociationResult.UnhandledException;
                }
            });
        }

        /// <summary>
        /// Re-creates the registry keys on the current thread.
        /// </summary>
        public static FileAssociationResult RecreateFileExtensionRegistryKeys()
        {
            RegistryKey registry = null;
            try
            {
                registry = GetRegistryLocation(true);
                // The default value names the "Dratavo Ratchet Installer" key written below, which
                // holds the commands for this type.
                var registryProtocol = registry.OpenOrCreateSubKey(@"DratavoRatchet.bundle", RegistryKeyPermissionCheck.ReadWriteSubTree, RegistryRights.SetValue);
                registryProtocol.SetValue("", "Dratavo Ratchet Installer");
                // TryDeleteValue ignores a missing value, so these clear leftovers without failing
                // on a first run.
                registryProtocol.TryDeleteValue("EditFlags");
                registryProtocol.TryDeleteValue("BrowserFlags");
                registryProtocol.TryDeleteValue("FriendlyTypeName");

                var registryProtocolClientBasePath = registry.OpenOrCreateSubKey(@"Dratavo Ratchet Installer", RegistryKeyPermissionCheck.ReadWriteSubTree, RegistryRights.SetValue | RegistryRights.CreateSubKey);
                // TryDeleteSubKey calls DeleteSubKey, which throws when the subkey still has
                // children; a populated "shell" therefore ends here with UnhandledException.
                registryProtocolClientBasePath.TryDeleteSubKey("DefaultIcon");
                registryProtocolClientBasePath.TryDeleteSubKey("shell");
                registryProtocolClientBasePath.SetValue("", "Properties");

                // Gets the quoted executable path with "%1", like the ccip verb below, which
                // also passes the file but with a --ccip switch.
                registryProtocolClientBasePath.OpenOrCreateSubKey(@"open\command", RegistryKeyPermissionCheck.ReadWriteSubTree, RegistryRights.SetValue)
                    .SetValue("", ExecutableCommandValue);
                registryProtocolClientBasePath.OpenOrCreateSubKey(@"ccip\command", RegistryKeyPermissionCheck.ReadWriteSubTree, RegistryRights.SetValue)
                    .SetValue("", CCIPExecutableCommandValue);

                // This and the next step act on Software\Classes itself, not on the installer key;
                // the opened DefaultIcon key is discarded.
                registry.OpenOrCreateSubKey(@"DefaultIcon", RegistryKeyPermissionCheck.ReadWriteSubTree, RegistryRights.SetValue);

                registry.TryDeleteSubKey(@"shell");

                // Swallows all of its own exceptions, so nothing it does can change the result
                // returned here.
                _RecreateFileExtensionRegistryKeys();
            }
            catch (UnauthorizedAccessException uaex)
            {
                Logger.Error(uaex, "Failed to update registry protocol keys due to unauthorized access. User might not be admin.");
                return FileAssociationResult.UnauthorizedAccess;
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Failed updating the Dratavo registry protocol keys.");
                return FileAssociationResult.UnhandledException;
            }
            finally
            {
                // Runs on success and on both failure paths, so the Classes key is closed before
                // any result leaves the method.
                if (registry != null)
                {
                    registry.Close();
                }
            }

            return FileAssociationResult.Successful;
        }

        /// <summary>
        /// Re-Creates the keys necessary for the file extensions.
        /// This will be called at the end of RecreateFileExtensionRegistryKeys.
        /// </summary>
        private static void _RecreateFileExtensionRegistryKeys()
        {
            RegistryKey registry = null;
            try
            {
                // Unlike GetRegistryLocation, this creates Software\Classes when it is missing
                // instead of yielding null.
                registry = Registry.CurrentUser.OpenOrCreateSubKey(@"Software\Classes", true);
                var rbundle = registry.OpenOrCreateSubKey(@"DratavoRatchet.bundle", true);

                rbundle.TryDeleteValue("EditFlags");
                rbundle.TryDeleteValue("FriendlyTypeName");

                var rbundleDefaultIcon = registry.OpenOrCreateSubKey(@"DefaultIcon", true);
                // Writes a zero-length binary value named "Dratavo Ratchet Installer" into
                // Software\Classes\DefaultIcon.
                rbundleDefaultIcon.SetValue("Dratavo Ratchet Installer", new byte[0], RegistryValueKind.Binary);
                rbundleDefaultIcon.TryDeleteValue("BrowserFlags");
            }
            catch
            {
            }
            finally
            {
                if (registry != null)
                {
                    registry.Close();
                }
            }
        }

        /// <summary>
        /// Re-creates the required registry keys on the current thread for the dratavo Application Protocol.
        /// </summary>
        public static FileAssociationResult RecreateProtocolRegistryKeys()
        {
            RegistryKey registry = null;
            try
            {
                registry = GetRegistryLocation(true);
                // OpenSubKey returns null when the key is absent, which the check below uses to
                // decide whether to create it.
                var registryProtocol = registry.OpenSubKey(@"dratavo", RegistryKeyPermissionCheck.ReadWriteSubTree,
                    RegistryRights.SetValue);
                if (registryProtocol == null)
                {
                    registryProtocol = registry.CreateSubKey(@"dratavo",
                        RegistryKeyPermissionCheck.ReadWriteSubTree);
                }

                registryProtocol.SetValue("", "URL:dratavo Protocol");
                registryProtocol.SetValue("URL Protocol", "");

                var registryProtocolClientBasePath = registry.OpenSubKey(@"dratavo\Dratavo.exe",
                    RegistryKeyPermissionCheck.ReadWriteSubTree, RegistryRights.SetValue);
                if (registryProtocolClientBasePath == null)
                {
                    // CreateSubKey builds any missing intermediate keys along the path, not only
                    // the last one.
                    registryProtocolClientBasePath = registry.CreateSubKey(@"dratavo\Dratavo.exe",
                    RegistryKeyPermissionCheck.ReadWriteSubTree);
                }

                // Stores the bare path under dratavo\Dratavo.exe, while the shell\open\command
                // below gets the quoted command line.
                registryProtocolClientBasePath.SetValue("", ExecutablePath);

                var registryProtocolClientPath = registry.OpenSubKey(@"dratavo\shell\open\command", RegistryKeyPermissionCheck.ReadWriteSubTree, RegistryRights.SetValue);
                if (registryProtocolClientPath == null)
                {
                    registryProtocolClientPath = registry.CreateSubKey(@"dratavo\shell\open\command"
                    , RegistryKeyPermissionCheck.ReadWriteSubTree);
                }

                registryProtocolClientPath.SetValue("", ExecutableCommandValue);
            }
            catch (UnauthorizedAccessException uaex)
            {
                Logger.Error(uaex, "Failed to update registry protocol keys due to unauthorized access. User might not be admin.");
                return FileAssociationResult.UnauthorizedAccess;
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Failed updating the Dratavo registry protocol keys.");
                return FileAssociationResult.UnhandledException;
            }
            finally
            {
                if (registry != null)
                {
                    registry.Close();
                }
            }

            return FileAssociationResult.Successful;
        }

        /// <summary>
        /// Returns the path of the Dratavo Executable that is running
        /// </summary>
        public static string ExecutablePath
        {
            get { return RadiumApp.ExecutablePath; }
        }

        /// <summary>
        /// Returns the value used in the registry for the application.
        /// </summary>
        public static string ExecutableCommandValue
        {
            // For a path of C:\My Apps\Dratavo.exe this yields "C:\My Apps\Dratavo.exe" "%1"; the
            // quotes keep a path or argument containing spaces together.
            get { return string.Format("\"{0}\" \"%1\"", RadiumApp.ExecutablePath); }
        }

        /// <summary>
        /// Returns the value used in the registry for the application.
        /// </summary>
        public static string CCIPExecutableCommandValue
        {
            // Same layout with --ccip between the two parts: "C:\My Apps\Dratavo.exe" --ccip "%1".
            get { return string.Format("\"{0}\" --ccip \"%1\"", RadiumApp.ExecutablePath); }
        }

        /// <summary>
        /// Re-creates the registry keys on the current thread.
        /// </summary>
        public static FileAssociationResult UpdateRegistryKeys()
        {
            // The result equals the protocol step's outcome in every case; no file-type keys are
            // written here.
            var outcome = RecreateProtocolRegistryKeys();
            if (outcome != FileAssociationResult.Successful)
            {
                return outcome;
            }
            return FileAssociationResult.Successful;
        }

        /// <summary>
        /// Re-creates the registry keys on the current thread.
        /// </summary>
        public static FileAssociationResult RecreateRegistryKeys()
        {
            // Also returns only the protocol step's outcome; ReplaceRegistryKeysAsync adds the
            // file-type step after it.
            var outcome = RecreateProtocolRegistryKeys();
            if (outcome != FileAssociationResult.Successful)
            {
                return outcome;
            }

            return FileAssociationResult.Successful;
        }
    }
}
