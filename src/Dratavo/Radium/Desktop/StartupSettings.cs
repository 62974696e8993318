/*
 * Exposes startup and window settings as static properties. Most values are read through
 * Laguna.Config, with the matching value from the older BaseSettings<GlobalSettings> instance as
 * the second argument. Each setter writes through Laguna.Config and then raises the matching
 * Laguna.Settings update event with the new value. Main window geometry prefers Laguna's
 * WindowBounds when present and otherwise falls back to the stored MainWindow setting converted to
 * pixels. An unexpected-exit flag is kept as the presence of a marker file, guarded by a lock.
 */
using Dratavo.Radium.Settings;

using Newtonsoft.Json;
using System;
using System.IO;
using Dratavo.Common.Threading;
using Dratavo.Common.Extensions;
using System.Windows;
using Dratavo.Radium.Desktop.Models.Settings.Laguna;
using System.Linq;

namespace Dratavo.Radium.Desktop
{
	/// <summary>
	/// Getters pair each Laguna value with its GlobalSettings counterpart, so a value still held
	/// only in the old settings is offered when Laguna has none.
	/// </summary>
	public static class StartupSettings
	{
		/// <summary>
		/// The value crosses between int and Laguna's ReleaseType enum by casting, so callers only
		/// see the integer.
		/// </summary>
		public static int ReleaseType
		{
			[System.Runtime.CompilerServices.MethodImpl( System.Runtime.CompilerServices.MethodImplOptions.NoInlining )]
			get => ( int ) Laguna.Config( x => x.Settings.General.ReleaseType, ( Dratavo.Radium.Desktop.Models.Settings.Laguna.ReleaseType ) Dratavo.Radium.Settings.BaseSettings<GlobalSettings>.Instance.ReleaseType );
			[System.Runtime.CompilerServices.MethodImpl( System.Runtime.CompilerServices.MethodImplOptions.NoInlining )]
			set
			{
				// The write goes to Laguna before the event is raised, so listeners reading the
				// setting during the event see the new value.
				Laguna.Config( c => c.Settings.General.ReleaseType = ( Dratavo.Radium.Desktop.Models.Settings.Laguna.ReleaseType )value, Dratavo.Radium.Desktop.Models.Settings.Laguna.ReleaseType.Release );
				Laguna.Settings.RaiseReleaseTypeUpdated( ( Dratavo.Radium.Desktop.Models.Settings.Laguna.ReleaseType )value );
			}
		}
		public static string LastClientVersion
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			get => Laguna.Config( x => x.Settings.General.LastClientVersion, Dratavo.Radium.Settings.BaseSettings<GlobalSettings>.Instance.LastClientVersion );
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			set
			{
                // The explicit string type argument is needed because the null second argument
                // alone does not fix the generic type.
                Laguna.Config<string>( c => c.Settings.General.LastClientVersion = value, null );
                Laguna.Settings.RaiseLastClientVersionUpdated( value );
			}
		}
		public static bool RunElevated
		{
			[System.Runtime.CompilerServices.MethodImpl( System.Runtime.CompilerServices.MethodImplOptions.NoInlining )]
			get => Laguna.Config( x => x.Settings.General.RunAsAdmin, Dratavo.Radium.Settings.BaseSettings<GlobalSettings>.Instance.RunElevated );
			[System.Runtime.CompilerServices.MethodImpl( System.Runtime.CompilerServices.MethodImplOptions.NoInlining )]
			set
			{
                Laguna.Config( c => ( c.Settings.General.RunAsAdmin = value ), false );
                Laguna.Settings.RaiseRunAsAdminUpdated( value );
			}
		}
		/// <summary>
		/// Locale is read-only here; this class offers no setter for it.
		/// </summary>
		public static string Locale
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			get => Laguna.Config( x => x.Locale, Dratavo.Radium.Settings.BaseSettings<GlobalSettings>.Instance.Locale );
		}
		public static string ReferralCode
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			get => Laguna.Config( x => x.Settings.General.ReferralCode, Dratavo.Radium.Settings.BaseSettings<GlobalSettings>.Instance.ReferralCode );
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			set
			{
                Laguna.Config<string>( c => c.Settings.General.ReferralCode = value, null );
                Laguna.Settings.RaiseReferralCodeUpdated( value );
			}
		}
		/// <summary>
		/// Username is read from the session section rather than General settings, and has no
		/// setter here.
		/// </summary>
		public static string Username
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			get => Laguna.Config( c => c.Session.Username, Dratavo.Radium.Settings.BaseSettings<GlobalSettings>.Instance.Username );
		}
		/// <summary>
		/// The legacy collection is cast element by element to string and copied into a new array
		/// for the second argument.
		/// </summary>
		public static string[] IncompatibilityAlertHistory
		{
			[System.Runtime.CompilerServices.MethodImpl( System.Runtime.CompilerServices.MethodImplOptions.NoInlining )]
			get => Laguna.Config( c => c.Settings.General.IncompatibilityAlertHistory, Dratavo.Radium.Settings.BaseSettings<GlobalSettings>.Instance.IncompatibilityAlertHistory.Cast<string>().ToArray() );
		}
		[System.Runtime.CompilerServices.MethodImpl( System.Runtime.CompilerServices.MethodImplOptions.NoInlining )]
		public static void AddIncompatibilityAlertHistory( string processId )
		{
			// The inner Config reads the current history, processId is appended, and the outer
			// Config stores the resulting array. The event is raised with just the added id, not
			// the full history.
			Laguna.Config( c => ( c.Settings.General.IncompatibilityAlertHistory = Laguna.Config( d => d.Settings.General.IncompatibilityAlertHistory
					.ConcatItem( processId ).ToArray(), ( string[] )null ) )
				, ( string[] )null );

			Laguna.Settings.RaiseIncompatibilityAlertHistoryUpdated( processId );
		}
		public static string[] PreviousStartupArgs
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			get => Laguna.Config( x => x.Settings.General.PreviousStartupArgs, Dratavo.Radium.Settings.BaseSettings<GlobalSettings>.Instance.PreviousStartupArgs.Cast<string>().ToArray() );
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			set
			{
                // The legacy list is emptied first so the getter's GlobalSettings argument no
                // longer carries the old arguments once Laguna holds the new ones.
                Dratavo.Radium.Settings.BaseSettings<GlobalSettings>.Instance.PreviousStartupArgs.Clear();
                Laguna.Config( c => c.Settings.General.PreviousStartupArgs = value, ( string[] )null );
                Laguna.Settings.RaisePreviousStartupArgsUpdated( value );
			}
		}
		/// <summary>
		/// Used only when GlobalSettings has no MainWindow entry. Its sizes are in
		/// device-independent units and are converted to pixels by the properties below.
		/// </summary>
		private static readonly WindowSetting DefaultMainWindow = new WindowSetting { Height = 1000, Width = 660, Left = 0, Top = 0, Maximized = false };
		private static WindowSetting MainWindow
		{
			[System.Runtime.CompilerServices.MethodImpl( System.Runtime.CompilerServices.MethodImplOptions.NoInlining )]
			get => Dratavo.Radium.Settings.BaseSettings<GlobalSettings>.Instance.MainWindow ?? DefaultMainWindow;
		}
		/// <summary>
		/// If Laguna's WindowBounds exists, its Width is used as stored, with no conversion.
		/// Otherwise the MainWindow width goes through DipToPixel. With no WindowBounds and no
		/// MainWindow entry, the result is DipToPixel(660).
		/// </summary>
		public static double MainWindowWidth => Laguna.Config( c => c.WindowBounds != null, false )
			? Laguna.Config( x => x.WindowBounds.Width, 0 )
			: RadiumApp.DipToPixel( MainWindow.Width );
		public static double MainWindowHeight => Laguna.Config( c => c.WindowBounds != null, false )
			? Laguna.Config( x => x.WindowBounds.Height, 0 )
			: RadiumApp.DipToPixel( MainWindow.Height );
		public static double MainWindowTop => Laguna.Config( c => c.WindowBounds != null, false )
			? Laguna.Config( x => x.WindowBounds.Y, 0 )
			: RadiumApp.DipToPixel( MainWindow.Top );
		public static double MainWindowLeft => Laguna.Config( c => c.WindowBounds != null, false )
			? Laguna.Config( x => x.WindowBounds.X, 0 )
			: RadiumApp.DipToPixel( MainWindow.Left );
		/// <summary>
		/// Maximize takes no pixel conversion; without WindowBounds it comes straight from
		/// MainWindow, false for the default.
		/// </summary>
		public static bool MainWindowMaximize => Laguna.Config( c => c.WindowBounds != null, false )
			? Laguna.Config( x => x.WindowBounds.Maximize, false )
			: MainWindow.Maximized;
		/// <summary>
		/// The path of the marker file whose existence alone records the unexpected-exit flag; its
		/// contents are never read.
		/// </summary>
		private static readonly string ApplicationFilesPath = Path.Combine( BaseSettings<GlobalSettings>.SettingsPath, "Radium.exe.config" );
		[JsonIgnore]
		public static bool UnexpectedExit
		{
			[System.Runtime.CompilerServices.MethodImpl( System.Runtime.CompilerServices.MethodImplOptions.NoInlining )]
			get => GetUnexpectedExit();
			[System.Runtime.CompilerServices.MethodImpl( System.Runtime.CompilerServices.MethodImplOptions.NoInlining )]
			set => SetUnexpectedExit( value );
		}
		[System.Runtime.CompilerServices.MethodImpl( System.Runtime.CompilerServices.MethodImplOptions.NoInlining )]
		private static bool GetUnexpectedExit()
		{
			// Taking the same lock as the setter keeps the existence check from running between
			// another thread's check and its create or delete.
			using( unexpectedExitLock.Enter() )
			{
				return File.Exists( StartupSettings.ApplicationFilesPath );
			}
		}
		private static readonly SmartLock unexpectedExitLock = new SmartLock( "unexpectedExitLock" );
		[System.Runtime.CompilerServices.MethodImpl( System.Runtime.CompilerServices.MethodImplOptions.NoInlining )]
		private static bool SetUnexpectedExit( bool value )
		{
			// Returns true only when the file state actually changed. Asking for the state that
			// already exists returns false, as does any IO failure, which is logged rather than
			// thrown.
			using( unexpectedExitLock.Enter() )
			{
				try
				{
					bool hasApplicationFiles = File.Exists( StartupSettings.ApplicationFilesPath );
					if( value && !hasApplicationFiles )
					{
						// Close releases the handle from File.Create at once, so a later Delete or
						// Exists does not meet an open file.
						File.Create( StartupSettings.ApplicationFilesPath ).Close();
						return true;
					}
					if( !value && hasApplicationFiles )
					{
						File.Delete( StartupSettings.ApplicationFilesPath );
						return true;
					}
				}
				catch( Exception ex )
				{
					Logging.Logger.Error( ex );
				}
				return false;
			}
		}
	}
}
