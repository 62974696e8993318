using System;
using CoreGraphics;
using Dratavo.Common;
using Dratavo.Logging;
using Dratavo.Radium.Networking;
using Foundation;
using WebKit;

namespace Dratavo.Radium.Mac
{
	public class MacTracker : ITracker
	{
		/// <summary>
		/// A zero-size, never-shown web view exists only to load the tracking page.
		/// </summary>
		public MacTracker()
		{
			// Setup tracking with no content.
			_webView = new WebView(new CGRect(0, 0, 0, 0), "webView", "webViewGroup");

			// Listen for the web page to complete loading.
			_webView.OnFinishedLoading += (sender, e) =>
			{
				Logger.Debug("webview finished loading.");
			};
		}

		public void Dispose()
		{
			Logger.Debug("Tracker Disposing.");
			// The view is dropped, not closed; a later Navigate would then fail inside the
			// UI-thread callback, outside this try.
			_webView = null;
		}

		public void Navigate()
		{
			try
			{
				// Begin the tracking session every after the install, uninstall, or launch.
				AppHelper.Invoke(() =>
				{
					Logger.Debug("Navigating to Url.");
					_webView.MainFrame.LoadRequest(new NSUrlRequest(Url));
				});
			}
			catch (Exception ex)
			{
				Dratavo.Logging.Logger.Error(ex, "Failed to navigate with the tracker.");
			}
		}

		public Uri Url
		{
			// Converted implicitly from NSUrl to Uri.
			get { return new NSUrl(_address); }
		}

		private WebView _webView;
		private string _address = "http://www.tracker.example/addons-tracker-v4.html";
		private readonly static LogCategory Logger = new LogCategory("MacTracker");
	}
}
