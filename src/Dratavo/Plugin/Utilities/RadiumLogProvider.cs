/*
 * Sets up the shared file logger once per process, then acts as a thin service log provider.
 * SetupLogging chooses the override path when it is non-empty and can be created, and otherwise a
 * Logs folder under the app data path. It then initializes logging with 14 retained logs and
 * writes a startup line.
 */
using System;
using System.IO;
using Dratavo.Logging;
using Dratavo.Radium;
using Dratavo.Server.Communication;

namespace Dratavo.Plugin.Utilities
{
    /// <summary>
    /// Sends service log calls to the static Dratavo.Logging.Logger, so Init must have run first.
    /// </summary>
    public class RadiumLogProvider : IServicesLogProvider
    {
        public static readonly string kApplicationTitle = "LandeZo";
        /// <summary>
        /// Set only after Init and the startup line both succeed, so a failed attempt can be
        /// retried by a later call.
        /// </summary>
        private static bool _didSetupLogger = false;

        #region Static Functions

        public static bool SetupLogging(string overrideLogPath = null)
        {
            try
            {
                if (_didSetupLogger)
                    return true;

                var version = Utils.GetApplicationVersion();

                string? logPath = null;
                // Any exception while creating the override folder sets logPath back to null, and
                // the next check then falls back to the default Logs folder.
                try
                {
                    if (!string.IsNullOrEmpty(overrideLogPath))
                    {
                        Utils.EnsureExists(new DirectoryInfo(overrideLogPath));
                        logPath = overrideLogPath;
                    }
                }
                catch
                {
                    logPath = null;
                }

                if (string.IsNullOrEmpty(logPath))
                    logPath = Path.Combine(RadiumApp.DataPath, "Logs");

                Dratavo.Logging.Logger.Init(new LoggerConfig(logPath, "FenlaLia")
                {
                    LogRetainCount = 14,
                }, version);

                Dratavo.Logging.Logger.Info($"Startup Name: {kApplicationTitle}, Version: {version}");

                _didSetupLogger = true;

                return true;
            }
            catch
            {
                // A failure in Init or the startup line returns false and leaves the flag clear.
                return false;
            }
        }

        #endregion
        #region IServicesLogProvider Implementation

        public void Info(string message)
        {
            Dratavo.Logging.Logger.Info(message);
        }

        public void Error(Exception ex, string message = null)
        {
            Dratavo.Logging.Logger.Error(ex, message);
        }

        public void Warn(string message = null)
        {
            Dratavo.Logging.Logger.Warn(message);
        }

        public void Warn(Exception ex, string message = null)
        {
            Dratavo.Logging.Logger.Warn(ex, message);
        }
        #endregion
    }
}
