/*
 * Creates and edits custom Minecraft game instances. CreateAsync validates the name and resolves
 * an optional mod loader by name. It then builds an install task through the factory and queues it
 * on the Minecraft install task manager, returning the task's profile id without awaiting the
 * install. Update loads an existing instance, applies only request fields that are set and differ,
 * and writes the instance to disk once if anything changed.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using FenlaLia.Contract.Minecraft;
using Dratavo.Common.Extensions;
using Dratavo.Domain.IO;
using Dratavo.Domain.Minecraft.ModLoader;
using Dratavo.Domain.Minecraft.Profile;
using Dratavo.Domain.Operation;
using Dratavo.Domain.Projects;
using Dratavo.Domain.Projects.Dependencies;
using Dratavo.Games.Minecraft;
using Dratavo.Games.Minecraft.InstallTasks;
using Dratavo.Logging;
using Dratavo.Model.Mapping;
using Dratavo.Radium.Games.Instance;
using Dratavo.Radium.InstallManagement;
using Dratavo.Radium.Mods;

namespace Dratavo.AppService.Mods {
	class CustomProfileAppService : ICustomProfileAppService {
		readonly ILogger _logger;
		readonly IModLoaderRepository _modLoaderRepository;
		readonly IGameInstanceRepository _gameInstanceRepository;
		readonly IProfileImageService _profileImageService;
		readonly ICustomProfileNameValidator _customProfileNameValidator;
		readonly IFileSystemService _fileSystemService;
		readonly IMinecraftInstallTaskFactory _minecraftInstallTaskFactory;
		readonly IModelMapper _modelMapper;
		/// <summary>
		/// Read from the provider once in the constructor; each task CreateAsync builds is enqueued
		/// here.
		/// </summary>
		readonly Radium.InstallManagement.InstallTaskManager _gameInstanceInstallTaskManager;

		public CustomProfileAppService(ILogger logger,
			IModLoaderRepository modLoaderRepository,
			IGameInstanceRepository gameInstanceRepository,
			IProfileImageService profileImageService,
			ICustomProfileNameValidator customProfileNameValidator,
			IFileSystemService fileService,
			IInstallTaskManagerProvider installTaskManagerProvider,
			IMinecraftInstallTaskFactory minecraftInstallTaskFactory,
			IModelMapper modelMapper) {

			_logger = logger;
			_modLoaderRepository = modLoaderRepository;
			_gameInstanceRepository = gameInstanceRepository;
			_profileImageService = profileImageService;
			_customProfileNameValidator = customProfileNameValidator;
			_fileSystemService = fileService;
			_minecraftInstallTaskFactory = minecraftInstallTaskFactory;
			_modelMapper = modelMapper;

			_gameInstanceInstallTaskManager = installTaskManagerProvider.MinecraftInstallTaskManager;
		}

		public async Task<Guid> CreateAsync(CreateMinecraftCustomInstanceRequest data) {
			if (!_customProfileNameValidator.IsValidate(data.Name)) {
				throw new Minecraft.Profile.InvalidProfileNameException(data.Name);
			}

			MinecraftModLoaderIndex modLoaderToUse = null;
			// A null or empty loader string leaves modLoaderToUse null, and that null is what gets
			// passed to GetModLoaderAsync below.
			if (!data.ModloaderVersionString.IsNullOrEmpty()) {
				var modLoaderCollection = await _modLoaderRepository.GetCollectionAsync();
				var modLoaders = modLoaderCollection.Values.ToList();
				// Match is an exact string comparison on Name; if several loaders share a name,
				// the first in the collection's order wins.
				modLoaderToUse = modLoaders.FirstOrDefault(m => m.Name == data.ModloaderVersionString);

				// An unknown loader name fails before any install task is created or queued.
				if (modLoaderToUse == null) {
					throw new Exception($"Modloader version {data.ModloaderVersionString} does not exist.");
				}
			}

			// Mods are mapped to ProjectVersion[] only when the request lists some, otherwise null
			// is passed; the new instance is always created unlocked.
			var installTask = _minecraftInstallTaskFactory.CreateProfileInstallTask(null, data.Name, data.MinecraftVersionString, await _modLoaderRepository.GetModLoaderAsync(modLoaderToUse), data.ProfileImagePath, _isUnlocked: true, atDirectory: 0, reportType: default(ProgressReportType), projectVersionsToInstall: data.ModsToInstall != null ? _modelMapper.Map<ProjectVersion[]>(data.ModsToInstall) : null, installSource: data.InstallSource);

			_gameInstanceInstallTaskManager.Enqueue(installTask);

			// The id is known as soon as the task exists, so callers get it while the install may
			// still be pending in the queue.
			return installTask.CustomProfileId;
		}

		public void Update(string guid, UpdateMinecraftInstancePropertiesRequest request) {
			try {
				var gameInstance = _gameInstanceRepository.Get<MinecraftGameInstance>(guid);

				if (gameInstance == null) {
					throw new Exception($"Minecraft Instance {guid} not found");
				}

				// Tracks whether any property changed so the instance is written to disk at most
				// once per call.
				bool shouldCommitChanges = false;

				// A null or empty name means keep the current one; the validator only runs when
				// the name actually differs, so resending the current name never throws.
				if (!string.IsNullOrEmpty(request.Name) && gameInstance.Name != request.Name) {
					if (!_customProfileNameValidator.IsValidate(request.Name)) {
						throw new Minecraft.Profile.InvalidProfileNameException(request.Name);
					}
					gameInstance.Name = request.Name;
					shouldCommitChanges = true;
				}

				// Each nullable field follows the same rule: null leaves the value alone, and an
				// equal value is not counted as a change.
				if (request.IsUnlocked.HasValue && gameInstance.IsUnlocked != request.IsUnlocked.Value) {
					gameInstance.SetIsUnlocked(request.IsUnlocked.Value);
					shouldCommitChanges = true;
				}

				if (request.IsMemoryOverride.HasValue && gameInstance.IsMemoryOverride != request.IsMemoryOverride.Value) {
					gameInstance.ChangeIsMemoryOverride(request.IsMemoryOverride.Value);
					shouldCommitChanges = true;
				}

				if (request.AllocatedMemory.HasValue && gameInstance.AllocatedMemory != request.AllocatedMemory.Value) {
					gameInstance.ChangeAllocatedMemory(request.AllocatedMemory.Value);
					shouldCommitChanges = true;
				}

				if (request.MemoryAllocatedType.HasValue && gameInstance.MemoryAllocatedType != request.MemoryAllocatedType.Value) {
					gameInstance.ChangeMinecraftMemoryAllocatedType(request.MemoryAllocatedType.Value);
					shouldCommitChanges = true;
				}

				if (request.PreferredReleaseType.HasValue && gameInstance.PreferenceReleaseType != request.PreferredReleaseType.Value) {
					gameInstance.ChangePreferenceReleaseType(request.PreferredReleaseType.Value);
					shouldCommitChanges = true;
				}


				// Unlike the fields above, the image path has no "not set" state: a null or empty
				// path that differs from the stored one removes the existing image.
				if (!_fileSystemService.ArePathsEqual(request.ProfileImagePath, gameInstance.ProfileImagePath)) {
					if (string.IsNullOrEmpty(request.ProfileImagePath)) {
						_profileImageService.RemoveImage(gameInstance);
					}
					else {
						_profileImageService.SaveImage(request.ProfileImagePath, gameInstance);
					}
					shouldCommitChanges = true;
				}

				// With no differences, nothing is written, so a request that only repeats current
				// values has no effect on disk.
				if (shouldCommitChanges) {
					gameInstance.SaveToDisk();
				}
			}
			catch (Exception e) {
				// Every failure, including a missing instance or an invalid name, is logged here
				// before being rethrown to the caller.
				_logger.Error(e);
				throw e;
			}
		}
	}
}
