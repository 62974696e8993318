/*
 * Finds the game's locale string. On Windows it reads a registry value, on macOS it reads a plist
 * file in the user profile, and on any other platform it returns the English key. Both readers
 * start from the English key, log a warning on any exception and return that default, so Detect
 * never throws from a read failure.
 */
using Dratavo.Domain.Platform;
using Dratavo.Logging;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Dratavo.Games.Sims4
{
	public class Sims4LocaleDetector : ISims4LocaleDetector
	{
		private readonly IPlatformResolver _platformResolver;

		public Sims4LocaleDetector(IPlatformResolver platformResolver)
		{
			_platformResolver = platformResolver;
		}

		public string Detect()
		{
			if (_platformResolver.IsWindows())
			{
				return GetLocaleFromRegistry();
			}
			if (_platformResolver.IsMacOS())
			{
				return GetLocaleFromPlistXML();
			}
			return TS4Constants.kTS4ENLocaleKey;
		}

		private string GetLocaleFromRegistry()
		{
			string result = TS4Constants.kTS4ENLocaleKey;
			try
			{
				// Registry.GetValue gives null when the key or value is absent, and ToString on
				// null throws. The catch then returns the English default.
				result = Registry.GetValue(TS4Constants.kTS4RegistryKey, TS4Constants.kTS4LocaleKeyName, null).ToString();
				return result;
			}
			catch (Exception exc)
			{
				Logger.Warn(exc, "Failed to read The Sims 4 locale value from the registry");
				return result;
			}
		}

		private string GetLocaleFromPlistXML()
		{
			string result = TS4Constants.kTS4ENLocaleKey;
			try
			{
				string userProfilePath = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
				string plistPath = Path.Combine(userProfilePath, TS4Constants.kTS4MacPlistLocation);
				if (!File.Exists(plistPath))
				{
					return result;
				}
				XDocument plistDocument = XDocument.Load(plistPath);
				// Each matching dictionary element's <key> children are zipped in order with its
				// non-key children. For example, <key>A</key><string>x</string> becomes A→x.
				// ToDictionary throws on a repeated key name, which falls through to the catch and
				// the default.
				Dictionary<string, string> plistValues = plistDocument.Descendants(TS4Constants.kTS4MacPlistElementsKey).SelectMany((XElement dict) => dict.Elements("key").Zip(from e in dict.Elements()
						where e.Name != "key"
						select e, (XElement k, XElement v) => new
						{
							Key = k,
							Value = v
						})).ToDictionary(i => i.Key.Value, i => i.Value.Value);
				// TryGetValue sets result to null on a miss, so the default has to be assigned
				// again.
				if (!plistValues.TryGetValue(TS4Constants.kTS4LocaleKeyName, out result))
				{
					result = TS4Constants.kTS4ENLocaleKey;
				}
				return result;
			}
			catch (Exception exc)
			{
				Logger.Warn(exc, "Failed to read The Sims 4 locale value from Origin .plist file");
				return result;
			}
		}
	}
}
