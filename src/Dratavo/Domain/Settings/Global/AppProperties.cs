/*
 * Application identity strings: app version, machine and user identifiers, user agent, app type,
 * OS version and install path. All are set once in the constructor without any checks, so nulls
 * are stored as given.
 */
namespace Dratavo.Domain.Settings.Global
{
    public class AppProperties
    {
        public AppProperties(
            string appVersion,
            string muid,
            string userAgent,
            string appType,
            string userId,
            string osVersion,
            string appInstallPath)
        {
            AppVersion = appVersion;
            Muid = muid;
            UserAgent = userAgent;
            AppType = appType;
            UserId = userId;
            OsVersion = osVersion;
            AppInstallPath = appInstallPath;
        }

        public string AppVersion { get; private set; }

        public string Muid { get; private set; }

        public string UserAgent { get; private set; }

        public string AppType { get; private set; }

        public string UserId { get; private set; }

        public string OsVersion { get; private set; }

        public string AppInstallPath { get; private set; }
    }
}
