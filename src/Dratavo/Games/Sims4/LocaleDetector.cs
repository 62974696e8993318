/*
 * Reads the locale setting of The Sims 4 from the registry on Windows, or from an XML property
 * list under the user profile on macOS. On any other platform, and whenever the value cannot be
 * read, it returns kTS4ENLocaleKey. Exceptions in either helper are logged as warnings instead of
 * being thrown.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Dratavo.Domain.Platform;
using Microsoft.Win32;
using Dratavo.Logging;

namespace Dratavo.Games.Sims4
{
    class LocaleDetector : ISims4LocaleDetector
    {
        private readonly IPlatformResolver _platformResolver;

        public LocaleDetector(IPlatformResolver platformResolver)
        {
            _platformResolver = platformResolver;
        }

        public string Detect()
        {
            if (_platformResolver.IsWindows())
            {
                return GetLocaleFromRegistry();
            }
            else if (_platformResolver.IsMacOS())
            {
                return GetLocaleFromPlistXML();
            }

            return TS4Constants.kTS4ENLocaleKey;
        }

        private string GetLocaleFromRegistry()
        {
            string locale = TS4Constants.kTS4ENLocaleKey;
            try
            {
                // Registry.GetValue returns null when the key is missing and returns the default
                // given here, also null, when the value is missing, so both cases keep English. A
                // value that is not a string, such as a DWORD, becomes its ToString text.
                object localeValue = Registry.GetValue(TS4Constants.kTS4RegistryKey, TS4Constants.kTS4LocaleKeyName, null);
                if (localeValue != null)
                {
                    locale = localeValue.ToString();
                }
            }
            catch (Exception e)
            {
                Logger.Warn(e, "Failed to read The Sims 4 locale value from the registry");
            }

            return locale;
        }

        private string GetLocaleFromPlistXML()
        {
            string locale = TS4Constants.kTS4ENLocaleKey;

            try
            {
                string userProfilePath = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
                string plistLoc = Path.Combine(userProfilePath, TS4Constants.kTS4MacPlistLocation);

                // A missing file returns English without logging a warning.
                if (!File.Exists(plistLoc))
                {
                    return locale;
                }

                XDocument plistDoc = XDocument.Load(plistLoc);
                // Pairs the key children of each matched element with its non-key children by
                // position, so the n-th key gets the n-th value. This works only when every key is
                // followed by exactly one value element, and nested matches are included as well.
                var pairs = plistDoc.Descendants(TS4Constants.kTS4MacPlistElementsKey)
                    .SelectMany(dict => dict.Elements("key")
                        .Zip(dict.Elements().Where(e => e.Name != "key"), (key, value) => new { Key = key, Value = value }));
                // A key that appears twice across all matched elements makes ToDictionary throw;
                // the catch then returns English, because locale has not been changed yet.
                var lookup = pairs.ToDictionary(p => p.Key.Value, p => p.Value.Value);

                // TryGetValue sets locale to null when the key is absent, which is why it is reset
                // to English here.
                if (!lookup.TryGetValue(TS4Constants.kTS4LocaleKeyName, out locale))
                {
                    locale = TS4Constants.kTS4ENLocaleKey;
                }
            }
            catch (Exception e)
            {
                Logger.Warn(e, "Failed to read The Sims 4 locale value from Origin .plist file");
            }

            return locale;
        }
    }
}
