/*
 * Collects client and system details for reporting and passes user-submitted reports on to the bug
 * reporting helper. Initialize first raises UsageProfileInfo with version, OS, window size,
 * rendering and .NET data. It then scans the CrashReport folder under the log path and raises
 * CrashReportFound with the parsed crash files; RemoveCrashReports deletes the files in that same
 * folder. The .NET version comes from registry checks tried from newest to oldest. Error entries
 * and addon changes reach subscribers through ErrorLogged and ReportAddonEvent, and each submit
 * method hands its report to BugReportingHelper with its own report type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dratavo.Logging;
using Dratavo.Radium.Desktop;
using Dratavo.Radium.Desktop.Framework;
using Newtonsoft.Json;
using System.Windows;
using Dratavo.Radium.Desktop.Features.Addons.Helpers;
using Dratavo.Radium.Features.Login.Messages;
using Dratavo.Radium.Messages;
using Dratavo.Radium.Metrics;
using System.IO;
using Dratavo.ServiceClients.Contracts;
using Dratavo.Radium.Desktop.Models.Reporting;
using Dratavo.Radium.BugReporting;
using Dratavo.Radium.Features.Addons.Messages;
using Dratavo.Radium.Voice.Adapters;
using Dratavo.Radium.Desktop.Models.Addons;
using Dratavo.Radium.ClientNotifications.Adapters;
using Dratavo.Radium.Desktop.Models.Settings.Laguna;

namespace Dratavo.Radium.Desktop.Adapters
{
	public class ReportingAdapter : IReportingAdapter, IDesktopAdapter
	{
		public event EventHandler<UsageProfileEventArgs> UsageProfileInfo;
		public event EventHandler<CrashReportFoundArgs> CrashReportFound;
		public event EventHandler<ErrorLoggedArgs> ErrorLogged;
		public event EventHandler<AddonReportEventArgs> ReportAddonEvent;

		private static readonly LogCategory _log = new LogCategory("ReportingAdapter");

		/// <summary>
		/// Sets up any event listeners or listeners
		/// </summary>
		public void Initialize()
		{
			// Send message that contains information about our managed resources, to be included in reporting
			var handler = UsageProfileInfo;
			// The handler is copied to a local before the null check, so a subscriber detaching
			// between the check and the call cannot cause a null invocation. With no subscribers
			// at this moment, the profile is not sent at all.
			if (handler != null)
			{
				// DefaultGameID is always sent as 0, and DotNetVersion comes from the registry
				// checks below.
				handler(this, new UsageProfileEventArgs()
				{
					ClientVersion = RadiumApp.ApplicationVersion.ToString(),
					OperatingSystemVersion = SystemInformationUtility.GetOperatingSystemName(),
					OperatingSystemBuild = Environment.OSVersion.ToString(),
					MainWindowWidth = StartupSettings.MainWindowWidth,
					MainWindowHeight = StartupSettings.MainWindowHeight,
					DefaultGameID = 0,
					SoftwareRendering = Laguna.Config<bool>(c => c.Settings.General.SoftwareRenderingMode, false, false),
					DotNetVersion = LatestNetFramework(),
					ReferralCode = StartupSettings.ReferralCode
				});
			}

			// Look for any crash logs that aren't matched with a Report ID
			CheckForCrashLogs();
		}

		/// <summary>
		/// Checks the framework version
		/// </summary>
		/// <returns></returns>
		public static float LatestNetFramework()
		{
			// Tests run newest first and the first match wins. A Full key Version of 4.5.51209
			// fails the 4.6 test (minor 5) and returns 4.5, while 4.8.03761 passes it and returns
			// 4.6. When no v4 key yields a version, 3.5 is returned without any further check.
			if (HasNetFramework46())
				return 4.6f;

			if (HasNetFramework45())
				return 4.5f;

			if (HasNetFramework40())
				return 4f;

			return 3.5f;
		}

		/// <summary>
		/// Checks for regkey for the .Net Frameworks
		/// </summary>
		/// <returns></returns>
		public static bool HasNetFramework46()
		{
			try
			{
				var framework = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(
					@"SOFTWARE\Microsoft\NET Framework Setup\NDP\v4\Full");
				// A missing key or a missing Version value gives false. A value that is not a
				// string or not a parsable version throws, is caught below and also gives false.
				if (framework == null)
					return false;

				// GetValue returns the value associated with the specified key name.
				var releaseKey = framework.GetValue("Version");

				if (releaseKey == null)
					return false;

				// converts string version to actual version obj
				var version = new Version((string) releaseKey);

				// Any 4.x with minor 6 or higher counts, so later 4.x releases also report as 4.6.
				if (version.Major == 4 && version.Minor >= 6)
					return true;
				else
					return false;
			}
			catch (Exception e)
			{
				_log.Error(e, "Accounting: Error checking HasNetFramework46");
				return false;
			}
		}

		/// <summary>
		/// Checks for regkey for the .Net Frameworks
		/// </summary>
		/// <returns></returns>
		public static bool HasNetFramework45()
		{
			try
			{
				var framework = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(
					@"SOFTWARE\Microsoft\NET Framework Setup\NDP\v4\Full");
				if (framework == null)
					return false;

				// GetValue returns the value associated with the specified key name.
				var releaseKey = framework.GetValue("Version");

				if (releaseKey == null)
					return false;

				// converts string version to actual version obj
				var version = new Version((string)releaseKey);

				// Only minor exactly 5 matches, unlike the 4.6 test; newer releases are picked up
				// earlier because of the order in LatestNetFramework.
				if (version.Major == 4 && version.Minor == 5)
					return true;
				else
					return false;
			}
			catch (Exception e)
			{
				_log.Error(e, "Accounting: Error checking HasNetFramework46");
				return false;
			}
		}

		/// <summary>
		/// Checks for regkey for the .Net Frameworks
		/// </summary>
		/// <returns></returns>
		public static bool HasNetFramework40()
		{
			// True if either the Full or the Client profile key holds a 4.x version.
			if (HasNetFramework40Full() || HasNetFramework40Client())
				return true;
			else
				return false;
		}

		/// <summary>
		/// Checks for 4.0 client regkey
		/// </summary>
		/// <returns></returns>
		public static bool HasNetFramework40Client()
		{
			try
			{
				var framework = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(
					@"SOFTWARE\Microsoft\NET Framework Setup\NDP\v4\Client");
				if (framework == null)
					return false;

				// GetValue returns the value associated with the specified key name.
				var releaseKey = framework.GetValue("Version");

				if (releaseKey == null)
					return false;

				// converts string version to actual version obj
				var version = new Version((string)releaseKey);

				// Minor >= 0 accepts any 4.x version in the Client key.
				if (version.Major == 4 && version.Minor >= 0)
					return true;
				else
					return false;
			}
			catch (Exception e)
			{
				_log.Error(e, "Accounting: Error checking HasNetFramework40Client");
				return false;
			}
		}

		/// <summary>
		/// Checks for 4.0 full regkey
		/// </summary>
		/// <returns></returns>
		public static bool HasNetFramework40Full()
		{
			try
			{
				var framework = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(
					@"SOFTWARE\Microsoft\NET Framework Setup\NDP\v4\Full");
				if (framework == null)
					return false;

				// GetValue returns the value associated with the specified key name.
				var releaseKey = framework.GetValue("Version");

				if (releaseKey == null)
					return false;

				// converts string version to actual version obj
				var version = new Version((string)releaseKey);

				if (version.Major == 4 && version.Minor >= 0)
					return true;
				else
					return false;
			}
			catch (Exception e)
			{
				_log.Error(e, "Accounting: Error checking HasNetFramework40Full");
				return false;
			}
		}

		/// <summary>
		/// Wraps the entry in ErrorLoggedArgs and raises ErrorLogged for current subscribers;
		/// nothing happens when none are attached.
		/// </summary>
		public void RaiseErrorLogged(LogFileEntry entry)
		{
			var handler = ErrorLogged;
			if (handler != null)
			{
				handler(this, new ErrorLoggedArgs(entry));
			}
		}

		public void ForceCrash()
		{
		}

		public void LogError()
		{
		}

		#region Crash Logs

		private void CheckForCrashLogs()
		{
			var crashLogs = PullCrashLogs();

			// When there are no crash files, or the folder is missing, the event is not raised.
			if (crashLogs.Count < 1)
				return;

			var handler = CrashReportFound;
			if (handler != null)
			{
				// Only the parsed details are passed on; the file paths used as dictionary keys
				// are dropped.
				var crashArray = crashLogs.Values.ToArray();
				handler(this, new CrashReportFoundArgs(crashArray));
			}
		}

		public void RemoveCrashReports()
		{
			var crashDirectory = new DirectoryInfo(RadiumApp.LogPath + @"\CrashReport");

			// Each file is deleted on its own, so one failure is logged and the remaining files
			// are still tried.
			foreach (var file in crashDirectory.GetFiles())
			{
				try
				{
					File.Delete(file.FullName);
				}
				catch (Exception ex)
				{
					_log.Error("Unable to remove crash report", ex);
				}
			}
		}

		/// <summary>
		/// Keys are full file paths, so each file gives one entry. The single try around the loop
		/// means the first unreadable or unparsable file ends the scan, and the entries read before
		/// it are still returned.
		/// </summary>
		private Dictionary<string, CrashDetails> PullCrashLogs()
		{
			var crashLogs = new Dictionary<string, CrashDetails>();

			try
			{
				var crashReportDirectory = new DirectoryInfo(RadiumApp.LogPath + @"\CrashReport");

				// A missing folder returns the empty dictionary instead of throwing.
				if (!crashReportDirectory.Exists)
					return crashLogs;

				foreach (var file in crashReportDirectory.GetFiles())
				{
					var contents = File.ReadAllText(file.FullName);
					CrashDetails crashDetails = JsonConvert.DeserializeObject<CrashDetails>(contents);

					crashLogs.Add(file.FullName, crashDetails);
				}
			}
			catch (Exception ex)
			{
				_log.Error("Unable to determine crash reports to resend", ex);
			}

			return crashLogs;
		}

		#endregion

		#region CallQuality

		public void SubmitCallQualityReport(int rating, string comments, string title)
		{
			BugReportingHelper.ReportCallQuality(rating, comments, title);
		}

		#endregion

		#region BugReport

		public void SubmitBugReport(string bugType, string description)
		{
			BugReportingHelper.SubmitUserReport(bugType, BugReportType.BUG, description);
		}

		#endregion

		#region Feedback

		public void SubmitFeedback(bool liked, string feedback)
		{
			// Feedback always uses the fixed category "Feedback"; the liked flag picks the
			// positive or negative report type.
			BugReportingHelper.SubmitUserReport("Feedback", liked ? BugReportType.FEEDBACKPOSITIVE : BugReportType.FEEDBACKNEGATIVE, feedback);
		}

		#endregion

		#region FeatureRequest

		public void SubmitFeatureRequest(string category, string request)
		{
			BugReportingHelper.SubmitUserReport(category, BugReportType.FEATURE, request);
		}

		#endregion

		#region AutoReport

		public void SubmitAutoReport(string errorType, string errorMessage)
		{
			// The message is wrapped in a new LagunaException so it can go through the
			// exception-based auto-report path, with errorType passed alongside.
			BugReportingHelper.SafelySubmitAutoReport(new LagunaException(errorMessage), errorType);
		}

		public void LogArray(string[] messages)
		{
			// Each message is logged as its own JSON log entry, in array order.
			for (var i = 0; i < messages.Length; i++)
			{
				_log.LogJson(messages[i]);
			}
		}

		#endregion

		#region Addon Events

		public void RaiseReportAddonEvent(int addonID, int categoryID, int parentCategoryID, int rootCategoryID, int fileID, int gameID, AddonInstancesChangedReason changeReason)
		{
			EventHandler<AddonReportEventArgs> eventHandler = ReportAddonEvent;
			if (eventHandler != null)
				eventHandler(this, new AddonReportEventArgs(addonID, categoryID, parentCategoryID, rootCategoryID, fileID, gameID, changeReason));
		}

		#endregion

	}
}
