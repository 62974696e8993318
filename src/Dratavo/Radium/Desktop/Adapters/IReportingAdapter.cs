/*
 * Declares the reporting desktop adapter. It raises events for usage profile info, found crash
 * reports, logged errors and addon reports. It takes automatic reports, bug reports, feedback,
 * call quality ratings and feature requests, and can log a batch of messages, force a crash or
 * remove crash reports.
 */
using Dratavo.Radium.Desktop.Framework;
using System;



namespace Dratavo.Radium.Desktop.Adapters
{
	public interface IReportingAdapter : IDesktopAdapter
	{
		event EventHandler<UsageProfileEventArgs> UsageProfileInfo;
		event EventHandler<CrashReportFoundArgs> CrashReportFound;
		event EventHandler<ErrorLoggedArgs> ErrorLogged;
        event EventHandler<AddonReportEventArgs> ReportAddonEvent;

		void SubmitAutoReport(string errorType, string errorMessage);
		void SubmitBugReport(string bugType, string description);
		void SubmitFeedback(bool liked, string feedback);
		void SubmitCallQualityReport(int rating, string comments, string title);
		void SubmitFeatureRequest(string category, string request);
		void LogArray(string[] messages);
		void ForceCrash();
		void RemoveCrashReports();

        /// <summary>
        /// Takes no arguments, unlike LogArray, so whatever this logs has to come from the
        /// implementation's own state.
        /// </summary>
        void LogError();
	}
}
