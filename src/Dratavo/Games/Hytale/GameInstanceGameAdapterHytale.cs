/*
 * Sets the directory for each category section of one game instance, using a single install
 * directory. The container builds a prototype with the services, and Clone makes one adapter per
 * instance. CalculateGameSections takes the sections from the default adapter and points every one
 * of them at that directory. On Windows the directory comes from a registry value: the
 * current-user hive is read first, then the local-machine hive, and a value is kept only if its
 * folder exists. On Linux it is the instance's install path. If no non-empty path is found, a
 * subfolder of the roaming application data folder is used.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dratavo.Common.Win.Reg;
using Dratavo.Domain.Games;
using Dratavo.Domain.Games.Instance;
using Dratavo.Domain.IO;
using Dratavo.Domain.Platform;
using IFileSystemService = Dratavo.Domain.IO.IFileSystemService;
using Dratavo.Logging;
using Dratavo.Radium;
using Dratavo.Radium.Extensions;
using Dratavo.Radium.Games.GameInstanceGameAdapters;

namespace Dratavo.Games.Hytale
{
	internal class GameInstanceGameAdapterHytale : GameInstanceGameAdapter, IClonableGameInstanceGameAdapter
	{
		private readonly IRegistryService _registryService;
		private readonly IEnvironmentService _environmentService;
		private readonly IPlatformResolver _platformResolver;
		private readonly IFileSystemService _fileSystemService;

		/// <summary>
		/// Returns an unbound adapter that shares this adapter's services but has no instance or
		/// default adapter; Clone supplies those.
		/// </summary>
		public IClonableGameInstanceGameAdapter CreatePrototype()
		{
			return new GameInstanceGameAdapterHytale(null, null, _registryService, _environmentService, _platformResolver, _fileSystemService);
		}

		public int GameId
		{
			get { return HytaleConstants.kHytaleGameID; }
		}

		/// <summary>
		/// Binds a new adapter to one instance and its default adapter, reusing the services given
		/// at construction.
		/// </summary>
		public IGameInstanceGameAdapter Clone(IGameInstance gameInstance, IGameInstanceGameAdapter defaultAdapter)
		{
			return new GameInstanceGameAdapterHytale(gameInstance, defaultAdapter, _registryService, _environmentService, _platformResolver, _fileSystemService);
		}

		/// <summary>
		/// The container uses this constructor, which leaves the instance and default adapter null,
		/// so the object serves as the prototype for Clone.
		/// </summary>
		public GameInstanceGameAdapterHytale(
			IRegistryService registryService,
			IEnvironmentService environmentService,
			IPlatformResolver platformResolver,
			IFileSystemService fileSystemService
		) : base(null, null)
		{
			_registryService = registryService;
			_environmentService = environmentService;
			_platformResolver = platformResolver;
			_fileSystemService = fileSystemService;
		}

		private GameInstanceGameAdapterHytale(
			IGameInstance gameInstance,
			IGameInstanceGameAdapter defaultAdapter,
			IRegistryService registryService,
			IEnvironmentService environmentService,
			IPlatformResolver platformResolver,
			IFileSystemService fileSystemService
		) : base(gameInstance, defaultAdapter)
		{
			_registryService = registryService;
			_environmentService = environmentService;
			_platformResolver = platformResolver;
			_fileSystemService = fileSystemService;
		}

		public override List<CategorySection> CalculateGameSections()
		{
			// The default adapter's list is changed in place and the same list is returned.
			var sections = _defaultAdapter.CalculateGameSections();
			OverrideCategorySectionPaths(sections);
			return sections;
		}

		private void OverrideCategorySectionPaths(List<CategorySection> sections)
		{
			string gameInstallPath = null;

			if (_platformResolver.IsWindows())
			{
				gameInstallPath = GetGameInstallPathFromRegistry();
			}
			// The two platform checks are independent, so if both were true the Linux path would
			// win because it is assigned second.
			if (_platformResolver.IsLinux())
			{
				gameInstallPath = ((IDomainGameInstance)_gameInstance).InstallPath;
			}

			// Fall back to default Hytale install location
			var basePath = !string.IsNullOrEmpty(gameInstallPath)
				? gameInstallPath
				: GetDefaultInstallPath();

			// Every section gets the same base directory, and an empty list comes back unchanged.
			foreach (var section in sections)
			{
				section.SetDirectory(basePath);
			}
		}

		private string GetGameInstallPathFromRegistry()
		{
			// Without these services the registry is skipped, and the caller falls back to the
			// default path.
			if (_registryService == null || _platformResolver == null || _fileSystemService == null)
			{
				return null;
			}

			// Each hive is read in its own try block, so an exception from the current-user read
			// still lets the local-machine read run.
			try
			{
				var regPathValue = _registryService.GetStringValue(
					HytaleConstants.kHytaleCurrentUserRegistryKeyPath,
					HytaleConstants.kHytaleGamePathKeyName,
					null
				);

				// A value that names a folder that does not exist is ignored, and the next source
				// is tried.
				if (!string.IsNullOrEmpty(regPathValue) && _fileSystemService.FolderExists(regPathValue))
				{
					return regPathValue;
				}
			}
			catch (Exception ex)
			{
				Logger.Warn(ex, $"Failed to read Hytale game install path from current user registry: {HytaleConstants.kHytaleCurrentUserRegistryKeyPath}\\{HytaleConstants.kHytaleGamePathKeyName}");
			}

			try
			{
				var regPathValue = _registryService.GetStringValue(
					HytaleConstants.kHytaleLocalMachineRegistryKeyPath,
					HytaleConstants.kHytaleGamePathKeyName,
					null
				);

				if (!string.IsNullOrEmpty(regPathValue) && _fileSystemService.FolderExists(regPathValue))
				{
					return regPathValue;
				}
			}
			catch (Exception ex)
			{
				Logger.Warn(ex, $"Failed to read Hytale game install path from local machine registry: {HytaleConstants.kHytaleLocalMachineRegistryKeyPath}\\{HytaleConstants.kHytaleGamePathKeyName}");
			}

			// Null tells the caller to use the default path.
			return null;
		}

		private string GetDefaultInstallPath()
		{
			// Default Hytale install location
			return System.IO.Path.Combine(
				Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
				"Hytale"
			);
		}
	}
}
