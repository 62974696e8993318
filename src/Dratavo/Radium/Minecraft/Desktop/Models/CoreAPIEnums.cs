using System;

namespace Dratavo.Radium.Minecraft.Desktop.Models
{
	/// <summary>
	/// Enum for the types of result from the export process
	/// </summary>
	public enum ExportMinecraftInstanceResultType
	{
		/// <summary>
		/// The operation was successful
		/// </summary>
		Success,

		/// <summary>
		/// There was an error that caused the operation to fail
		/// </summary>
		Error,

		/// <summary>
		/// The operation was cancelled by the user
		/// </summary>
		Cancel,
	}

	/// <summary>
	/// Results of installing the launcher. Unlike the other result enums, this one has no Cancel
	/// member, so callers cannot report a user cancellation through it.
	/// </summary>
	public enum InstallMinecraftLauncherResultCode
	{
		/// <summary>
		/// Success has the implicit value 0, which is also the enum's default. A result field that
		/// is never assigned therefore reads as Success rather than Error.
		/// </summary>
		Success,
		/// <summary>
		/// Error takes the implicit value 1. Inserting a member above it would renumber it and
		/// change any value stored or compared as an integer.
		/// </summary>
		Error,
	}

	/// <summary>
	/// Enum containing the different reasons for the <see cref="IFenlaLiaAPI.MinecraftCategoriesChanged"/> event
	/// </summary>
	public enum MinecraftCategoriesChangedReason
	{
		/// <summary>
		/// Indicates the reason was due to the categories being initialized with data
		/// </summary>
		Initialized,
		/// <summary>
		/// Indicates the reason was due to the categories having been updated
		/// </summary>
		Updated,

		/// <summary>
		/// Indicates that the reason was due to the Minecraft categories having been loaded from disk.
		/// </summary>
		LoadedFromDisk,
	}

	/// <summary>
	/// Enum containing the different reasons for the <see cref="IFenlaLiaAPI.MinecraftInstanceChanged"/> event
	/// </summary>
	public enum MinecraftInstancesChangedReason
	{
		/// <summary>
		/// Indicates the event was fired due to the list being initialized
		/// </summary>
		Initialized,
		/// <summary>
		/// Indicates the reason was due to the list having been loaded from disk
		/// </summary>
		LoadedFromDisk,
		/// <summary>
		/// Indicates the reason was due to the list having been saved to the disk
		/// </summary>
		SavedToDisk,
		/// <summary>
		/// Indicates the effect was due to an instance having been added to the database
		/// </summary>
		AddedToDatabase,
		/// <summary>
		/// Indicates the effect was due to an instance having been removed from the database
		/// </summary>
		RemovedFromDatabase,
		/// <summary>
		/// Indicates that the timestamp for when an instance was last played was updated.
		/// </summary>
		UpdateGameInstanceLastPlayed,
		/// <summary>
		/// Indicates that the instance's unlocked state has been updated.
		/// </summary>
		UpdateGameInstanceIsUnlocked,
		/// <summary>
		/// Indicates that an instance's ProjectID has been updated
		/// </summary>
		UpdateGameInstanceModpackProjectID,
		/// <summary>
		/// Indicates that an instance's FileID has been updated
		/// </summary>
		UpdateGameInstanceModpackFileID,
		/// <summary>
		/// Indicates that an instance's update available has been updated.
		/// </summary>
		UpdateGameInstanceUpdateAvailable,
		/// <summary>
		/// Indicates that an instance's file date has been updated.
		/// </summary>
		UpdateGameInstanceFileDate,
		/// <summary>
		/// Indicates that an instance's base modloader has been updated
		/// </summary>
		UpdateGameInstanceBaseModloader,
		/// <summary>
		/// Indicates that an instance's doesn't use global release type setting has been updated
		/// </summary>
		UpdateGameInstancePreferenceReleaseType,
		/// <summary>
		/// Indicates that an instance's doesn't use global memory size setting has been updated
		/// </summary>
		UpdateGameInstanceIsMemoryOverride,
		/// <summary>
		/// Indicates that an instance's custom memory size has been updated
		/// </summary>
		UpdateGameInstanceAllocatedMemory,
		/// <summary>
		/// Indicates that the settings of a given minecraft instance have been modified.
		/// </summary>
		UpdateGameInstanceSettingsChanged,
	}

	/// <summary>
	/// Enum containing the different reasons for the <see cref="IFenlaLiaAPI.MinecraftSettingsChanged"/> event
	/// </summary>
	public enum MinecraftSettingsChangedReason
	{
		/// <summary>
		/// Indicates the reason was due to the settings being initialized with data
		/// </summary>
		Initialized,
		/// <summary>
		/// Indicates the reason was due to the settings having been updated
		/// </summary>
		Updated
	}

	/// <summary>
	/// Enum representing the different types of section
	/// </summary>
	public enum MinecraftCategorySectionType
	{
		/// <summary>
		/// Represents a type assigned to the "All Categories" section.
		/// </summary>
		All = -1,

		/// <summary>
		/// Represents the modpacks section.
		/// </summary>
		Modpacks = 4471,

		/// <summary>
		/// Represents the maps section.
		/// </summary>
		Maps    = 17,

		/// <summary>
		/// Represents the mods section.
		/// </summary>
		Mods    = 6,

		/// <summary>
		/// Represents the resourcepacks section.
		/// </summary>
		ResourcePacks = 12
	}

	/// <summary>
	/// Enum containing the results that can be returned for the launch process
	/// </summary>
	public enum LaunchMinecraftInstanceResultType
	{
		/// <summary>
		/// The operation was successful
		/// </summary>
		Success,

		/// <summary>
		/// There was an error that caused the operation to fail
		/// </summary>
		Error,

		/// <summary>
		/// The operation was cancelled by the user
		/// </summary>
		Cancel,
	}

	/// <summary>
	/// Results of repairing an instance. The members take the implicit values 0, 1 and 2 in the
	/// same order as the import, update, launch and export result enums. Casting between these
	/// enums keeps the meaning only while that order is shared.
	/// </summary>
	public enum RepairMinecraftInstanceResultCode
	{
		/// <summary>
		/// The operation was successful
		/// </summary>
		Success,

		/// <summary>
		/// There was an error that caused the operation to fail
		/// </summary>
		Error,

		/// <summary>
		/// The operation was cancelled by the user
		/// </summary>
		Cancel
	}

	/// <summary>
	/// Results of importing an instance. Its default value is Success (0), so code that reads an
	/// unset result will treat it as success.
	/// </summary>
	public enum ImportMinecraftInstanceResultCode
	{
		/// <summary>
		/// The operation was successful
		/// </summary>
		Success,

		/// <summary>
		/// There was an error that caused the operation to fail
		/// </summary>
		Error,

		/// <summary>
		/// The operation was cancelled by the user
		/// </summary>
		Cancel
	}

	/// <summary>
	/// Results of updating an instance. New members belong after Cancel so that Success, Error and
	/// Cancel keep their values 0, 1 and 2.
	/// </summary>
	public enum UpdateMinecraftInstanceResultCode
	{
		/// <summary>
		/// The operation was successful
		/// </summary>
		Success,

		/// <summary>
		/// There was an error that caused the operation to fail
		/// </summary>
		Error,

		/// <summary>
		/// The operation was cancelled by the user
		/// </summary>
		Cancel,
	}

	/// <summary>
	/// Reasons for changes to the unknown-mod results. The members are numbered implicitly from
	/// Initialized = 0 up to ScanResult = 6. Reordering them shifts every later value, so new
	/// reasons belong at the end.
	/// </summary>
	public enum UnknownModResultsChangedReason
	{
		/// <summary>
		/// Indicates initialization
		/// </summary>
		Initialized,
		/// <summary>
		/// Indicates the results were loaded from disk and re-matched.
		/// </summary>
		Loaded,
		/// <summary>
		/// Indicates a new instance was added or a settings folder was removed.
		/// </summary>
		Refresh,
		/// <summary>
		/// Indicates a result was removed.
		/// </summary>
		Deleted,
		/// <summary>
		/// Indicates that a results's IsEnabled flag has been changed.
		/// </summary>
		UpdateIsEnabled,
		/// <summary>
		/// Indicates that a results's FilenameOnDisk has been changed.
		/// </summary>
		UpdateFilenameOnDisk,
		/// <summary>
		/// Indicates that a results's scan result has been changed.
		/// </summary>
		ScanResult
	}
}
