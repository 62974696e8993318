/*
 * Resolves folder paths under the user's local application data folder: a cached data path and a
 * log path derived from a command-line argument, each overridable by its setter.
 */
using System;
using System.Linq;
using System.IO;

namespace Dratavo.Radium
{
    public static class RadiumApp
    {
        #region Fields

        private const string kAgentFolderOverwolfApp = @"Overwolf\Dratavo";

        private static string _dataPath;
        private static string _logPath;

        #endregion

        #region Properties

        public static string DataPath
        {
            get
            {
                // Built on first read; setting null restores the default on the next read.
                if (_dataPath == null)
                {
                    _dataPath = Path.Combine(SystemDataPath, kAgentFolderOverwolfApp);
                }
                return _dataPath;
            }
            set
            {
                _dataPath = value;
            }
        }

        public static string LogPath
        {
            get
            {
                if (_logPath == null)
                {
                    try
                    {
                        // Takes the text after the first '=' of the first --owapp= argument;
                        // --owapp=abc-def=x gives abc-def.
                        string appId = Environment.GetCommandLineArgs()
                            .Where(a => a.StartsWith("--owapp=", StringComparison.Ordinal))
                            .Select(a => a.Split(new[] { '=' })[1])
                            .FirstOrDefault();

                        if (appId == null)
                        {
                            return null;
                        }

                        // Keeps the part before the first hyphen: abc-def gives abc.
                        string appChip = appId.Split(new[] { '-' })[0].Trim();

                        return Path.Combine(SystemDataPath, @"Overwolf\Log\Apps\" + appChip);
                    }
                    catch
                    {
                        // Any failure yields null instead of throwing.
                        return null;
                    }
                }

                // Only a value assigned through the setter is returned here.
                return _logPath;
            }
            set
            {
                _logPath = value;
            }
        }

        public static string SystemDataPath
        {
            get { return Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData); }
        }

        #endregion
    }
}
