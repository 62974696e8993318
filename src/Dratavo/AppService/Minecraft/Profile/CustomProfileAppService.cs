/*
 * Applies a partial property update to a stored Minecraft instance. Update loads the instance by
 * id and compares each supplied request field with its current value. It calls the instance's
 * change method only where the two differ, then saves the instance to disk once at the end if
 * anything changed. Some request values carry special meaning: "deleteJavaArgs" clears the Java
 * arguments, an empty environment map clears that override, "root" clears the group, and Java
 * version strings map to an enum. Any failure is logged and thrown again to the caller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dratavo.AppService.Mods;
using FenlaLia.Contract.Modpack;
using Dratavo.Domain.IO;
using Dratavo.Domain.Minecraft.ModLoader;
using Dratavo.Domain.Minecraft.Profile;
using Dratavo.Logging;
using Dratavo.Radium.Games.Instance;
using Dratavo.Radium.InstallManagement;
using Dratavo.Radium.Mods;
using Dratavo.Radium.Utilities;
using Dratavo.Games.Minecraft;

namespace Dratavo.AppService.Minecraft.Profile
{
	internal class CustomProfileAppService : ICustomProfileAppService
	{
		private readonly ILogger _logger;
		private readonly IModLoaderRepository _modLoaderRepository;
		private readonly IGameInstanceRepository _gameInstanceRepository;
		private readonly IProfileImageService _profileImageService;
		private readonly ICustomProfileNameValidator _customProfileNameValidator;
		private readonly IFileSystemService _fileSystemService;
		private readonly Dratavo.Radium.InstallManagement.InstallTaskManager _gameInstanceInstallTaskManager;

		public CustomProfileAppService(ILogger logger, IModLoaderRepository modLoaderRepository, IGameInstanceRepository gameInstanceRepository, IProfileImageService profileImageService, ICustomProfileNameValidator customProfileNameValidator, IFileSystemService fileService, IInstallTaskManagerProvider installTaskManagerProvider)
		{
			_logger = logger;
			_modLoaderRepository = modLoaderRepository;
			_gameInstanceRepository = gameInstanceRepository;
			_profileImageService = profileImageService;
			_customProfileNameValidator = customProfileNameValidator;
			_fileSystemService = fileService;
			_gameInstanceInstallTaskManager = installTaskManagerProvider.MinecraftInstallTaskManager;
		}
		/// <summary>
		/// Throws when the instance is missing or a new name fails validation. Saving happens only
		/// after every field has been applied, so a throw here leaves nothing written to disk.
		/// </summary>
		public void Update(string modpackId, UpdateModpackPropertiesRequest request)
		{
			try
			{
				var minecraftDetails = _gameInstanceRepository.Get<MinecraftGameInstance>(modpackId);
				if (minecraftDetails is null)
				{
					throw new Exception($"Minecraft Instance {modpackId} not found");
				}

				var requiresSaveToDisk = false;

				// A null or empty name means no rename, and the validator runs only when the name
				// actually differs from the current one.
				if (!string.IsNullOrEmpty(request.Name) && minecraftDetails.Name != request.Name)
				{
					if (!_customProfileNameValidator.IsValidate(request.Name))
					{
						throw new InvalidProfileNameException(request.Name);
					}

					minecraftDetails.Name = request.Name;
					requiresSaveToDisk = true;
				}

				if (request.IsUnlocked.HasValue && minecraftDetails.IsUnlocked != request.IsUnlocked.Value)
				{
					minecraftDetails.SetIsUnlocked(request.IsUnlocked.Value);
					requiresSaveToDisk = true;
				}

				if (request.IsMemoryOverride.HasValue &&
				    minecraftDetails.IsMemoryOverride != request.IsMemoryOverride.Value)
				{
					minecraftDetails.ChangeIsMemoryOverride((bool)request.IsMemoryOverride);
					requiresSaveToDisk = true;
				}

				if (request.AllocatedMemory.HasValue && minecraftDetails.AllocatedMemory != request.AllocatedMemory.Value)
				{
					minecraftDetails.ChangeAllocatedMemory((int)request.AllocatedMemory);
					requiresSaveToDisk = true;
				}

				// Request enum values are cast to the domain enum by their underlying number, so
				// both enums need the same numbering for the comparison and the change to mean the
				// same member.
				if (request.MemoryAllocatedType.HasValue &&
				    minecraftDetails.MemoryAllocatedType != (Dratavo.Domain.Minecraft.Launcher.MinecraftMemoryAllocatedType)request.MemoryAllocatedType.Value)
				{
					minecraftDetails.ChangeMinecraftMemoryAllocatedType((Dratavo.Domain.Minecraft.Launcher.MinecraftMemoryAllocatedType)request.MemoryAllocatedType.Value);
					requiresSaveToDisk = true;
				}

				if (request.JavaArgsOverride != null && minecraftDetails.JavaArgsOverride != request.JavaArgsOverride)
				{
					// The value "deleteJavaArgs" clears the override by storing null. Any other
					// non-null string, an empty one included, is stored as given.
					string? localJavaArgsOverride = request.JavaArgsOverride == "deleteJavaArgs" ? null : request.JavaArgsOverride;
					minecraftDetails.ChangeJavaArgsOverride(localJavaArgsOverride);
					requiresSaveToDisk = true;
				}

				if (request.EnvironmentVariablesOverride != null)
				{
					// An empty map becomes null, so cleared and never-set compare equal. For
					// example, a stored null and a request {} give no change and no save.
					Dictionary<string, string>? newEnv = request.EnvironmentVariablesOverride.Count == 0
						? null
						: request.EnvironmentVariablesOverride;

					if (!AreSameEnvironmentVariables(minecraftDetails.EnvironmentVariablesOverride, newEnv))
					{
						minecraftDetails.ChangeEnvironmentVariablesOverride(newEnv);
						requiresSaveToDisk = true;
					}
				}

				if (request.JavaVersionOverride != null)
				{
					JavaVersionOverride? parsed = ParseJavaVersionOverride(request.JavaVersionOverride);
					if (minecraftDetails.JavaVersionOverride != parsed)
					{
						minecraftDetails.ChangeJavaVersionOverride(parsed);
						requiresSaveToDisk = true;
					}
				}

				if (request.PreferredReleaseType.HasValue &&
				    minecraftDetails.PreferenceReleaseType != (Dratavo.Domain.Projects.Files.ProjectFileReleaseType)request.PreferredReleaseType.Value)
				{
					minecraftDetails.ChangePreferenceReleaseType((Dratavo.Domain.Projects.Files.ProjectFileReleaseType)request.PreferredReleaseType.Value);
					requiresSaveToDisk = true;
				}

				if (request.LastPlayed.HasValue && minecraftDetails.LastPlayed != request.LastPlayed.Value)
				{
					minecraftDetails.ChangeLastPlayed(request.LastPlayed.Value);
					requiresSaveToDisk = true;
				}

				if (request.PlayedCount.HasValue && minecraftDetails.PlayedCount != request.PlayedCount.Value)
				{
					minecraftDetails.ChangePlayedCount(request.PlayedCount.Value);
					requiresSaveToDisk = true;
				}

				if (request.TimePlayed.HasValue && minecraftDetails.TimePlayed != request.TimePlayed.Value)
				{
					minecraftDetails.ChangeTimePlayed(request.TimePlayed.Value);
					requiresSaveToDisk = true;
				}

				if (!string.IsNullOrEmpty(request.ProfileImagePath) &&
				    request.ProfileImagePath != minecraftDetails.ProfileImagePath)
				{
					minecraftDetails.ChangeProfileImagePath(request.ProfileImagePath);
					requiresSaveToDisk = true;
				}

				// Unlike the other fields, the group marks the instance for saving whenever it is
				// supplied, even when unchanged; "root" is stored as a null group id.
				if (!string.IsNullOrEmpty(request.GroupId))
				{
					if (request.GroupId == "root")
					{
						minecraftDetails.SetGroupId(null);
					}
					else
					{
						minecraftDetails.SetGroupId(request.GroupId);
					}

					requiresSaveToDisk = true;
				}

				// One SaveToDisk after all the changes writes the instance once per call, and not
				// at all when nothing changed.
				if (requiresSaveToDisk)
				{
					minecraftDetails.SaveToDisk();
				}
			}
			catch (Exception ex)
			{
				_logger.Error(ex);
				throw ex;
			}
		}

		// Unknown values return null (no change).
		private static JavaVersionOverride? ParseJavaVersionOverride(string wire)
		{
			if (wire == "default") return null; // treated as "no change"
			if (wire == "gameDefault") return JavaVersionOverride.GameDefault;
			if (wire == "java8") return JavaVersionOverride.Java8;
			if (wire == "java17") return JavaVersionOverride.Java17;
			if (wire == "java21") return JavaVersionOverride.Java21;
			if (wire == "java25") return JavaVersionOverride.Java25;
			return null;
		}

		// Order-insensitive equality; null only equals null.
		private static bool AreSameEnvironmentVariables(
			Dictionary<string, string>? current,
			Dictionary<string, string>? requested)
		{
			if (current == null || requested == null)
			{
				return current == requested;
			}

			// With equal counts and unique keys, finding no pair of current that is missing from
			// requested means both hold the same pairs. For example, {A=1,B=2} equals {B=2,A=1},
			// but {A=1} and {A=2} differ, because Except compares whole key-value pairs.
			return current.Count == requested.Count &&
			       !current.Except(requested).Any();
		}
	}

	/// <summary>
	/// The reason string is "InvalidProfileName", and the message includes the rejected name.
	/// </summary>
	public class InvalidProfileNameException : ReasonException
	{
		public InvalidProfileNameException(string profileName)
			: base(CreateProfileExceptionType.InvalidProfileName.ToString(),
				$"Invalid profile name {profileName}")
		{
		}
	}
}
