/*
 * Drives the macOS app from launch to termination. DidFinishLaunching registers the crash and
 * shutdown handlers, initializes the app, and starts periodic tasks, the socket server and the
 * session. It then adds arguments taken from the mounted installer image to the launch arguments,
 * processes them, and starts the startup process. Crash handling, task-failure reporting and
 * shutdown requests share _syncRoot and _isHandlingCrash, so a shutdown request is dropped while a
 * crash is being reported. Every shutdown path ends in Shutdown, which saves state only if
 * RadiumApp.IsStarted was set at the end of a full launch, and then terminates the application.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using AppKit;
using Dratavo.Common;
using Dratavo.Common.Base;
using Dratavo.Common.Extensions;
using Dratavo.Logging;
using Dratavo.Radium.Auth;
using Dratavo.Radium.BugReporting;
using Dratavo.Radium.Core;
using Dratavo.Radium.Desktop.Adapters;
using Dratavo.Radium.Desktop.Models;
using Dratavo.Radium.Desktop.Models.Reporting;
using Dratavo.Radium.DesktopService.Features.Lifetime;
using Dratavo.Radium.DesktopService.Features.Settings;
using Dratavo.Radium.Friends;
using Dratavo.Radium.Html.Providers.RadiumSockets;
using Dratavo.Radium.Performance;
using Dratavo.Radium.Settings;
using Dratavo.Radium.Startup;
using Dratavo.Radium.Utilities;
using Foundation;

namespace Dratavo.Radium.Mac
{
	[Register("AppDelegate")]
	public class AppDelegate : NSApplicationDelegate
	{
		public AppDelegate()
		{
			// AppHelper.UIContext is set to the constructing thread's context here, before any
			// handler below marshals work through AppHelper.
			AppHelper.UIContext = SynchronizationContext.Current;
		}

		public override void DidFinishLaunching(NSNotification notification)
		{
			try
			{
				StartConsoleFilter();

				FolderUtility.RemoveQuarantine(NSBundle.MainBundle.BundlePath);

				// register our event handlers
				SetupEventHandlers();

				List<string> arguments = NSProcessInfo.ProcessInfo.Arguments.ToList();

				// Handlers are registered before this call, so exceptions and shutdown requests
				// raised during initialization already reach them.
				RadiumAppInitializationResult initResult = RadiumApp.Initialize(arguments.ToArray());

				// IsStarted is still false at this point, so Shutdown skips PrepareShutdown and
				// only terminates.
				if (initResult == RadiumAppInitializationResult.Shutdown)
				{
					Shutdown();
					return;
				}
				PerfManager.Instance.MeasurePerf("Radium->Main", "Initialized Logger, Settings, and CheckForUpdates",
					PerfStartupReportCategory.Main, PerfStartupReportSubcategory.InitializedLoggerSettingsAndUpdates,
					doNotForward: true);

				LaunchPeriodicTasks();
				PerfManager.Instance.MeasurePerf("Radium->Main", "Refreshed Notification Area, Started Periodic Tasks, Initialized Friends",
					PerfStartupReportCategory.Main, PerfStartupReportSubcategory.StartedPeriodicTasks);

				RadiumSocketServer.Instance.Start(new ShutdownEventProxy(Shutdown));
				PerfManager.Instance.MeasurePerf("Radium->HtmlManager", "Electron Started",
					PerfStartupReportCategory.Main, PerfStartupReportSubcategory.ElectronStarted, doNotForward: true);

				// A session failure is logged and launch continues. Any other exception in this
				// block skips every remaining step through the outer catch.
				try
				{
					SessionManager.Instance.Initialize();
				}
				catch (Exception ex)
				{
					Logger.Error(ex);
				}

				// Runs before ProcessLaunchArgs because it appends to the same list, so arguments
				// recovered from the installer image are processed together with the command-line
				// ones.
				ProcessInstallerArgs(arguments);

				ProcessLaunchArgs(arguments);

				PerfManager.Instance.MeasurePerf("Radium->StartupManager", "Start",
					PerfStartupReportCategory.StartupManager, PerfStartupReportSubcategory.StartupManagerStart);
				LaunchStartupManager();

				IdleDetection.Instance.Start();
				// Set last, so only a launch that got through every step above makes Shutdown run
				// PrepareShutdown.
				RadiumApp.IsStarted = true;
			}
			catch (Exception exception)
			{
				// When any step throws, the remaining steps are skipped, IsStarted stays false and
				// no shutdown is requested here.
				Logger.Error(exception, exception.Message);
			}
		}

		private void HandleUnhandledException(object sender, UnhandledExceptionEventArgs e)
		{
			try
			{
				// A payload that is not an Exception is replaced with a placeholder, so
				// HandleCrash always gets an exception to log and report.
				AppHelper.Invoke((() => HandleCrash("AppDomain UnhandledException", e.ExceptionObject as Exception ?? new Exception("Unknown"), new { e.IsTerminating })));
			}
			catch (Exception ex)
			{
				Logger.Error(ex, "Crash reporter crashed.");
			}
			finally
			{
				// Runs whether or not HandleCrash or its dispatch succeeded, logging the original
				// exception object.
				Logger.Error(e.ExceptionObject as Exception, "Crash and burn said the blind man...");
			}
		}

		private void OnUnobservedTaskException(object sender, UnobservedTaskExceptionEventArgs e)
		{
			lock (_syncRoot)
			{
				// Marking the exception observed keeps the unobserved-exception policy from
				// escalating it; the exception is reported instead and no shutdown follows.
				e.SetObserved();

				BugReportingHelper.SafelySubmitAutoReport(e.Exception ?? new Exception("Unknown task exception"), "An unhandled exception occurred in a background worker thread.");
			}
		}

		private void RadiumApp_ShutdownRequested(object sender, EventArgs e)
		{
			lock (_syncRoot)
			{
				// Requests arriving while HandleCrash is reporting are dropped, since HandleCrash
				// calls Shutdown itself in its finally block.
				if (!_isHandlingCrash)
				{
					Logger.Info("Shutdown Requested");
					Shutdown();
				}
			}
		}

		private void StartupComplete(object obj, EventArgs args)
		{
			// Unsubscribe because this can only ever happen once per launch
			StartupProcess.Instance.StartupComplete -= StartupComplete;
			PerfManager.Instance.MeasurePerf("Radium->StartupManager", "MainWindow Created",
				PerfStartupReportCategory.StartupManager, PerfStartupReportSubcategory.MainWindowCreated);
		}

		/// <summary>
		/// Handles any uncaught exceptions by submitting a crash report and shutting down the app.
		/// </summary>
		private void HandleCrash(string source, Exception ex, object data = null)
		{
			try
			{
				// The flag is checked and set under the lock so that concurrent crashes produce
				// only one report.
				lock (_syncRoot)
				{
					if (_isHandlingCrash)
					{
						// The finally block below still runs on this return, so it clears the flag
						// and calls Shutdown as well.
						return;
					}

					_isHandlingCrash = true;
				}

				Logger.Fatal(ex, "Crash Detection - " + source, data);

				try
				{
					// Report failures are caught on their own so that Shutdown in the finally
					// block is still reached after the fatal log.
					BugReportingHelper.SubmitCrashReport(ex, BaseSettings<GlobalSettings>.Instance.Username, "Automatic Crash Report");
				}
				catch (Exception reportException)
				{
					Logger.Error(reportException, "Failed to submit crash report!");
				}
			}
			finally
			{
				lock (_syncRoot)
				{
					_isHandlingCrash = false;
				}

				Logger.Info("Shutting down after unhandled error");
				Shutdown();
			}
		}

		private void LaunchStartupManager()
		{
			// Subscribing before Start means a StartupComplete raised during Start is not missed.
			StartupProcess.Instance.StartupComplete += StartupComplete;
			StartupProcess.Instance.Start();
		}

		/// <summary>
		/// Starts a timer to perform periodic tasks
		/// </summary>
		private void LaunchPeriodicTasks()
		{
			try
			{
				Logger.Info("Initializing Periodic Tasks");

				// The implementation is assigned before StartTimer so that the timer's tasks use
				// the Mac overrides. Its constructor also initializes MacReachabilityManager.
				BaseSingleton<PeriodicTasks>.Instance.Implementation = new MacPeriodicTaskImplementation();

				BaseSingleton<PeriodicTasks>.Instance.StartTimer();

				BaseSingleton<PeriodicTasks>.Instance.Implementation.InitializeTracker(new MacTracker());

				var notificationCenter = AppKit.NSWorkspace.SharedWorkspace.NotificationCenter;
				// The observer token is kept in a field. On power-off, EndSession is posted to the
				// UI context through AppHelper.BeginInvoke.
				_powerOffObserver = notificationCenter.AddObserver(AppKit.NSWorkspace.WillPowerOffNotification, n => {
					AppHelper.BeginInvoke(() =>
					{
						Logger.Info("Powering off.");
						BaseSingleton<PeriodicTasks>.Instance.EndSession();
					});
				});
			}
			catch (Exception ex)
			{
				Logger.Error(ex, "Unable to initialize timer!");
			}
		}

		/// <summary>
		/// Stop any time consuming tasks
		/// </summary>
		private void PrepareShutdown()
		{
			// Each step has its own try, so a failure in one does not skip the later ones.
			// Settings are saved first, then the core is shut down and its databases and game
			// instances are written, and friends are shut down last.
			try
			{
				Logger.Info("PrepareShutdown");
				BaseSettings<GlobalSettings>.Instance.IsFirstRun = false;
				BaseSettings<GlobalSettings>.Instance.Save();
			}
			catch (Exception ex)
			{
				Logger.Error(ex, "CClientApp - DoShutdown - Exception occurred while saving settings");
			}

			try
			{
				CoreManager.Shutdown();
			}
			catch (Exception ex)
			{
				Logger.Error(ex, "CClientApp - DoShutdown - Exception while shutting down core");
			}

			try
			{
				CoreManager.SaveRemoteDatabases(true);
			}
			catch (Exception ex)
			{
				Logger.Error(ex, "CClientApp - DoShutdown - Exception while saving to disk");
			}

			try
			{
				CoreManager.SaveGameInstances();
			}
			catch (Exception ex)
			{
				Logger.Error(ex, "Exception while saving GameInstances to disk");
			}

			try
			{
				BaseSingleton<FriendsManager>.Instance.Shutdown();
			}
			catch (Exception ex)
			{
				Logger.Error(ex);
			}
		}

		/// <summary>
		/// Parses the drag'n'dropped twitch dmg string for launch parameters.
		/// </summary>
		private void ProcessInstallerArgs(List<string> args)
		{
			try
			{
				// Installer arguments are read only when the StorageAdapter file does not exist
				// yet.
				if (File.Exists(StorageAdapter.Filename))
				{
					return;
				}

				var mountedDmgs = new Process
				{
					StartInfo =
					{
						FileName    = "hdiutil",
						Arguments   = "info",
						UseShellExecute = false,
						RedirectStandardOutput = true,
					}
				};

				// ReadToEnd blocks until hdiutil closes its output, so the 500 ms wait afterwards
				// only bounds the wait for the process to exit.
				mountedDmgs.Start();
				string output = mountedDmgs.StandardOutput.ReadToEnd();
				mountedDmgs.WaitForExit(500);

				var lines = output.Split(new char[] { '\n' });
				var findHDIUTILOutput = new Regex(@"image-path\s+:\s+");

				// The lazy groups split at the first hyphen inside the brackets. A bracket holding
				// a-b-c gives Command "a" and Value "b-c", which is appended below as "/a=b-c".
				var findTwitchLaunchParameter = new Regex(@"Twitch_\[(?<Command>.*?)-(?<Value>.*?)\]");

				foreach (var line in lines)
				{
					// This should never produce any false positives. The line that starts with image-path
					// is the path to the installer the user mounted.
					var match = findHDIUTILOutput.Match(line);
					if (match != null && match.Success)
					{
						// Removing the key and separator leaves only the image path, and its file
						// name is then tested for a parameter.
						var file = new FileInfo(line.Remove(match.Index, match.Length));

						// Appends any /Var={0} commands at the end of that dmg.
						if (findTwitchLaunchParameter.IsMatch(file.Name))
						{
							var launchParameter = findTwitchLaunchParameter.Match(file.Name);
							var command = launchParameter.Groups["Command"].Value;
							var value = launchParameter.Groups["Value"].Value;

							args.Add("/" + command + "=" + value);
						}
					}
				}
			}
			catch (Exception ex)
			{
				Logger.Error(ex, "Failed to process installer args.");
			}
		}

		private void ProcessLaunchArgs(List<string> args)
		{
			try
			{
				if (args != null)
				{
					List<string> notProcessedArgs = new List<string>(args);

					try
					{
						// CoreManager receives the whole list, installer arguments included. A
						// failure here is logged and per-argument processing still runs.
						CoreManager.StartupArgs = args.ToArray();
					}
					catch (Exception e)
					{
						Logger.Error(e);
					}

					// Each argument is processed in its own try, so one failing argument does not
					// stop the rest.
					foreach (string arg in args)
					{
						try
						{
							Logger.Info("StartupArg: " + arg);
							CommandProcessor.Instance.ProcessCommand(arg, true);
						}
						catch (Exception e)
						{
							Logger.Error(e);
						}
					}
				}
			}
			catch (Exception ex)
			{
				Logger.Error(ex);
			}
		}

		private void SetupEventHandlers()
		{
			AppDomain.CurrentDomain.UnhandledException += HandleUnhandledException;
			TaskScheduler.UnobservedTaskException += OnUnobservedTaskException;
			RadiumApp.ShutdownRequested += RadiumApp_ShutdownRequested;
		}

		/// <summary>
		/// Makes sure we aren't being called twice for the shutdown process.
		/// </summary>
		private void Shutdown()
		{
			// Regardless of what goes on we will shut down. Which we will do by
			// 1: requesting shutdown.
			// 2: on a timer, terminating the app if the request didn't work.
			TaskEx.Delay(5000, (state) => { Terminate(); });

			// PrepareShutdown runs only while IsStarted is true and clears it afterwards, so a
			// second Shutdown call goes straight to Terminate. Terminate runs in finally even if
			// saving throws.
			TaskEx.TryRun(() =>
			{
				try
				{
					Logger.Info("Starting Shutdown");
					if (RadiumApp.IsStarted)
					{
						PrepareShutdown();
						RadiumApp.IsStarted = false;
						Logger.Info("Shutdown Completed");
					}
				}
				finally
				{
					Terminate();
				}
			});
		}

		private void StartConsoleFilter()
		{
		}

		private void Terminate()
		{
			// The NSApplication call is dispatched through AppHelper.Invoke onto the captured UI
			// context.
			AppHelper.Invoke(() =>
			{
				NSApplication.SharedApplication.Terminate(this);
			});
		}

		private void ReleaseDesignerOutlets()
		{
		}

		/// <summary>
		/// True only while HandleCrash is reporting. It is read and written under _syncRoot
		/// together with the shutdown handler.
		/// </summary>
		private bool _isHandlingCrash;
		private NSObject _powerOffObserver;
		private readonly object _syncRoot = new object();
	}
}
