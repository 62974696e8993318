using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Dratavo.Common.Extensions;
using Dratavo.Common.IO;
using Dratavo.Domain.Modpacks;
using Dratavo.Domain.Projects;
using Dratavo.Extensions;
using Dratavo.Logging;
using Dratavo.Radium.Extensions;
using Dratavo.Radium.Games.Instance;
using Dratavo.Radium.Mods;

namespace Dratavo.Radium.Addons
{
	/// <summary>
	/// Runs three independent upkeep jobs, each gated by its own timestamp, so calling it often
	/// only does work once an interval has passed.
	/// </summary>
	public class AddonsPeriodicTasks : IModPeriodicTasks
	{
		/// <summary>
		/// Time between updates of mods installed across all game instances
		/// </summary>
		static readonly TimeSpan AddOnUpdateCheckInterval = TimeSpan.FromHours(1);

		/// <summary>
		/// Time between updates of Addon category caches
		/// </summary>
		static readonly TimeSpan CategoryCacheUpdateInterval = TimeSpan.FromHours(6);

		/// <summary>
		/// Time between cleaning up our temp folder
		/// </summary>
		static readonly TimeSpan TempFolderCleanupInterval = TimeSpan.FromMinutes(60);

		/// <summary>
		/// Time since last modified before we will delete files in our temp folder
		/// </summary>
		static readonly TimeSpan TempFolderCleanupFileExpirationInterval = TimeSpan.FromMinutes(60);

		/// <summary>
		/// Minimum time between trims of the installed-mods store through the project repository.
		/// </summary>
		static readonly TimeSpan InstalledAddonsDatabaseTrimInterval = TimeSpan.FromMinutes(30);

		/// <summary>
		/// Matches a session temp root folder name inside the parent directory of the current temp root,
		/// i.e. "CF_" followed by letters and digits only.
		/// </summary>
		static readonly Regex OwnSessionTempRootPattern = new Regex(
			@"^CF_[A-Za-z0-9]+$",
			RegexOptions.Compiled
		);

		/// <summary>
		/// Update-check interval in seconds, read from user settings with 900 as the default.
		/// Anything under 900 falls back to AddOnUpdateCheckInterval (3600), so a setting of 600
		/// gives an hourly check, not a 10-minute one.
		/// </summary>
		static int AddOnUpdateCheckIntervalSeconds
		{
			get
			{
				int interval = ElectronSettingsManager.Instance.GetSetting( s => s.AddonSettings.UpdateFrequencyInSecs.Value, 900, false );

				// The floor is 900, but the fallback is 3600, so values just below the floor jump
				// to a longer interval than the floor itself.
				if ( interval < 900 )
					return (int)AddOnUpdateCheckInterval.TotalSeconds;

				return interval;
			}
		}

		readonly ILogger _logger;
		readonly IGameInstanceRepository _gameInstanceRepository;
		readonly IModpackInstanceRepository _modpackInstanceRepository;
		readonly IProjectRepository _projectRepository;
		readonly IProjectUpdateService _projectUpdateService;

		/// <summary>
		/// Starts at now, so the first update check waits a full interval after startup.
		/// </summary>
		DateTime _lastAddOnUpdateCheck = DateTime.UtcNow;
		/// <summary>
		/// Starts at MinValue, so the first temp cleanup runs on the first pass.
		/// </summary>
		DateTime _lastTempFolderCleanup = DateTime.MinValue;
		/// <summary>
		/// Starts at now, so the first store trim waits a full interval.
		/// </summary>
		DateTime _lastInstalledAddonsDatabaseCleanup = DateTime.UtcNow;

		public AddonsPeriodicTasks( ILogger logger,
			IGameInstanceRepository gameInstanceRepository,
			IModpackInstanceRepository modpackInstanceRepository,
			IProjectRepository projectRepository,
			IProjectUpdateService projectUpdateService )
		{
			_logger = logger;
			_gameInstanceRepository = gameInstanceRepository;
			_modpackInstanceRepository = modpackInstanceRepository;
			_projectRepository = projectRepository;
			_projectUpdateService = projectUpdateService;
		}

		/// <summary>
		/// The tasks run in order inside one try. An exception from the update check skips the
		/// cleanup and the trim for this pass. It is logged, not rethrown.
		/// </summary>
		public async Task DoPeriodicTasksAsync()
		{
			try
			{
				await CheckForProjectUpdatesAsync();
				CleanupTempFolder();

				InstalledAddonsDatabasePeriodicTasks();
			}
			catch ( Exception e )
			{
				_logger.Error( e );
			}
		}

		async Task CheckForProjectUpdatesAsync()
		{
			// The interval is read from settings on every call, so a changed setting takes effect
			// on the next pass.
			if ( DateTime.UtcNow.Subtract( _lastAddOnUpdateCheck ).TotalSeconds < AddOnUpdateCheckIntervalSeconds )
				return;

			// This message always shows the default 60 minutes, even when the interval from
			// settings is different.
			_logger.Info( $"Mods update interval of {AddOnUpdateCheckInterval.TotalMinutes} minutes has elapsed. Checking for mod updates..." );

			// The timestamp is set before the checks run, so a failed check is not retried until
			// the next interval.
			_lastAddOnUpdateCheck = DateTime.UtcNow;

			_gameInstanceRepository.CheckForUpdates( typeof( AddonGameInstance ), false );

			IEnumerable<ModpackInstance> instances = _modpackInstanceRepository.GetAll();
			await _projectUpdateService.CheckForModpacksUpdatesAsync( instances );
		}

		/// <summary>
		/// <para>Cleans up the current temp root, deleting files older than <c>TempFolderCleanupFileExpirationInterval</c>
		/// and removing folders that end up empty.</para>
		///
		/// <para>Stale session temp roots next to the current one are swept the same way
		/// and removed when empty.</para>
		/// </summary>
		void CleanupTempFolder()
		{
			try
			{
				if ( !_lastTempFolderCleanup.HasTimeIntervalElapsedUtc( TempFolderCleanupInterval ) )
					return;

				_lastTempFolderCleanup = DateTime.UtcNow;

				var currentRoot = new DirectoryInfo( Utility.TempPathRoot );
				CleanupFolder( currentRoot );

				// The current root is cleaned but never deleted. Only stale sibling roots are
				// removed once empty. Each stale root has its own try, so one failure does not
				// stop the rest.
				foreach ( DirectoryInfo staleRoot in GetStaleOwnSessionTempRoots( currentRoot ) )
				{
					try
					{
						CleanupFolder( staleRoot );
						TryDeleteIfEmpty( staleRoot );
					}
					catch ( Exception e )
					{
						_logger.Warn( e, $"Error sweeping stale temp root: {staleRoot.FullName}" );
					}
				}
			}
			catch ( Exception e )
			{
				_logger.Error( e, "Error during CleanupTempFolder() periodic task." );
			}
		}

		/// <summary>
		/// Locates session temp root folders next to currentRoot, other than currentRoot itself,
		/// whose names match <c>OwnSessionTempRootPattern</c>.
		/// </summary>
		internal static IEnumerable<DirectoryInfo> GetStaleOwnSessionTempRoots( DirectoryInfo currentRoot )
		{
			// A root with no parent, or a parent that no longer exists, yields nothing.
			DirectoryInfo parent = currentRoot.Parent;

			if ( parent == null || !parent.Exists )
				yield break;

			foreach ( DirectoryInfo directory in parent.EnumerateDirectories() )
			{
				// An ordinal, case-sensitive path compare. The current root is left out by its
				// exact FullName.
				if ( directory.FullName.Equals( currentRoot.FullName, System.StringComparison.Ordinal ) )
					continue;

				if ( !OwnSessionTempRootPattern.IsMatch( directory.Name ) )
					continue;

				yield return directory;
			}
		}

		void TryDeleteIfEmpty( DirectoryInfo folder )
		{
			try
			{
				// Refresh is needed because Exists and the contents were cached before
				// CleanupFolder deleted entries.
				folder.Refresh();

				if ( folder.Exists && folder.IsEmpty() )
					folder.Delete();
			}
			catch ( Exception e )
			{
				_logger.Warn( e, $"Error removing stale temp root: {folder.FullName}" );
			}
		}

		/// <summary>
		/// Recurses depth-first, so child folders are emptied before the parent checks whether they
		/// are empty. Folders are removed whatever their age, but files are removed only once their
		/// last write is older than the expiration interval.
		/// </summary>
		void CleanupFolder( DirectoryInfo folder )
		{
			DirectoryInfo folderToCleanup = folder.PatchForLongPathSupport();

			if ( !folderToCleanup.Exists )
				return;

			foreach ( DirectoryInfo directory in folderToCleanup.EnumerateDirectories() )
			{
				CleanupFolder( directory );

				// Folders still holding files that are too new are kept and are retried on a later
				// pass.
				if ( directory.IsEmpty() )
				{
					try
					{
						directory.Delete();
					}
					catch ( Exception e )
					{
						_logger.Warn( e, $"Error removing temp folder: {directory.FullName}" );
					}
				}
			}

			foreach ( FileInfo file in from file in folderToCleanup.EnumerateFiles()
									   where file.LastWriteTimeUtc.HasTimeIntervalElapsedUtc( TempFolderCleanupFileExpirationInterval )
									   select file )
			{
				try
				{
					// Read-only must be cleared first, or Delete throws on read-only files.
					file.IsReadOnly = false;
					file.Delete();
				}
				catch ( Exception e )
				{
					_logger.Warn( e, $"Error removing temp file: {file.FullName}" );
				}
			}
		}

		void InstalledAddonsDatabasePeriodicTasks()
		{
			if ( !_lastInstalledAddonsDatabaseCleanup.HasTimeIntervalElapsedUtc( InstalledAddonsDatabaseTrimInterval ) )
				return;

			_lastInstalledAddonsDatabaseCleanup = DateTime.UtcNow;

			_projectRepository.DoPeriodicTasks();
		}
	}
}
