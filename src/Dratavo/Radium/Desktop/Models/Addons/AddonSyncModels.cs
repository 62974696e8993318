using System;
using System.Collections.Generic;
using System.Linq;
using Dratavo.Radium.AddonSync;
using Dratavo.Radium.Desktop.Framework;
using Dratavo.Radium.Desktop.Utility;
using Newtonsoft.Json;
using Dratavo.ClientService.Models;
using System.IO;
using Dratavo.Logging;

namespace Dratavo.Radium.Desktop.Models.Addons
{
	/// <summary>
	/// Addon Sync: Profile Info
	/// </summary>
	public class AddonSyncProfileInfo : IDesktopAdapterModel
	{
		/// <summary>
		/// The unique identifier for the Game Instance this sync profile is used by
		/// </summary>
		[JsonProperty]
		public Guid GameInstanceGuid { get; private set; }

		/// <summary>
		/// Represents if the sync profile's game instance is ready for syncing
		/// </summary>
		[JsonProperty]
		public bool IsReady { get; private set; }

		/// <summary>
		/// Represents if the sync profile is configured with an account
		/// </summary>
		[JsonProperty]
		public bool IsConfigured { get; private set; }

		/// <summary>
		/// Have backup setting has been configured
		/// </summary>
		[JsonProperty]
		public bool IsBackupConfigured { get; private set; }

		/// <summary>
		/// Represents the user's enabled preference value
		/// </summary>
		[JsonProperty]
		public bool PreferenceEnabled { get; private set; }

		/// <summary>
		/// Represents the user's auto delete preference value.
		/// </summary>
		[JsonProperty]
		public bool PreferenceAutoDelete { get; private set; }

		/// <summary>
		/// Represents the user's auto sync preference value.
		/// </summary>
		[JsonProperty]
		public bool PreferenceAutoSync { get; private set; }

		/// <summary>
		/// Represents the user's backup saved variables preference value.
		/// </summary>
		[JsonProperty]
		public bool PreferenceBackupSavedVariables { get; private set; }

		/// <summary>
		/// Display value for the last time this profile was synced
		/// </summary>
		[JsonProperty]
		public string DisplayLastSyncDate { get; private set; }

		/// <summary>
		/// Display value for last time the backup on this profile was performed
		/// </summary>
		[JsonProperty]
		public string DisplayLastBackupDate { get; private set; }

		/// <summary>
		/// Last date this profile was synced, Milliseconds since 1/1/1970
		/// </summary>
		[JsonProperty]
		public double LastSyncDate { get; private set; }

		/// <summary>
		/// The profile's id (Game Instance ID)
		/// </summary>
		[JsonProperty]
		public int ProfileID { get; private set; }

		/// <summary>
		/// The profile's name (Game Instance Name)
		/// </summary>
		[JsonProperty]
		public string ProfileName { get; private set; }

		/// <summary>
		/// Hash of the last backup that was uploaded
		/// </summary>
		[JsonProperty]
		public long LastBackupFingerprint { get; private set; }

		/// <summary>
		/// Screen width of the machine that did the last backup
		/// </summary>
		[JsonProperty]
		public long LastBackupScreenWidth { get; private set; }

		/// <summary>
		/// Screen height of the machine that did the last backup
		/// </summary>
		[JsonProperty]
		public long LastBackupScreenHeight { get; private set; }

		/// <summary>
		/// Last date a backup was performed, Milliseconds since 1/1/1970
		/// </summary>
		[JsonProperty]
		public double LastBackupDate { get; private set; }

		/// <summary>
		/// The profile's game id
		/// </summary>
		[JsonProperty]
		public int GameID { get; private set; }

		/// <summary>
		/// The profile's computers
		/// </summary>
		[JsonProperty]
		public AddonSyncComputerInfo[] Computers { get; private set; }

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="profile"></param>
		public AddonSyncProfileInfo(CSyncProfile profile)
		{
			// LastBackupFingerprint, LastBackupScreenWidth, LastBackupScreenHeight and GameID come
			// from the synced game instance and serialize as 0 when there is none.
			var model = profile.SyncedGameInstance;

			GameInstanceGuid = profile.GameInstanceGuid;
			IsReady = profile.IsReady;
			IsConfigured = profile.IsConfigured;
			IsBackupConfigured = profile.IsBackupConfigured;
			PreferenceAutoDelete = profile.PreferenceAutoDelete;
			PreferenceAutoSync = profile.PreferenceAutoSync;
			PreferenceBackupSavedVariables = profile.PreferenceBackupSavedVariables;
			PreferenceEnabled = profile.PreferenceEnabled;

			// Math.Max clamps a pre-1970 (negative) ToUnixMs result to 0, so an unset or default
			// date reaches the interface as 0 rather than a negative millisecond count.
			LastSyncDate = Math.Max(profile.LastSyncDate.ToUnixMs(), 0);
			DisplayLastSyncDate = profile.DisplayLastSyncDate;

			// SyncedGameInstance may be null; every field read from it (date, ID, name, computers)
			// falls back to 0 or null so the constructor never dereferences a missing instance.
			LastBackupDate = (model != null) ? Math.Max(model.LastBackupDate.ToUnixMs(), 0) : 0;
			LastBackupFingerprint = (model != null) ? model.LastBackupFingerprint : 0;
			LastBackupScreenWidth = (model != null) ? model.LastBackupScreenWidth : 0;
			LastBackupScreenHeight = (model != null) ? model.LastBackupScreenHeight : 0;
			GameID = (model != null) ? model.GameID : 0;
			DisplayLastBackupDate = profile.DisplayLastBackupDate;
			// DisplayLastSyncDate is assigned a second time with the same source value; the
			// earlier assignment already set it.
			DisplayLastSyncDate = profile.DisplayLastSyncDate;

			// ProfileID and ProfileName come from the game instance, not the profile, so they are
			// 0 and null until a synced instance exists.
			ProfileID = (model != null) ? model.InstanceID : 0;
			ProfileName = (model != null) ? model.InstanceName : null;

			// Null, not an empty array, signals that there is no synced game instance; the
			// interface receives null for Computers in that case.
			Computers = (model != null) ? model.Computers.ToAddonSyncComputerInfos() : null;
		}
	}

	/// <summary>
	/// Addon Sync: Method Result
	/// </summary>
	public class AddonSyncMethodResult : IDesktopAdapterModel
	{
		/// <summary>
		/// Method results.
		/// </summary>
		[JsonProperty]
		public AddonSyncMethodResultType ResultCode { get; set; }

		/// <summary>
		/// Error message (if failed).
		/// </summary>
		[JsonProperty]
		public string Message { get; set; }

		/// <summary>
		/// Addon Sync method result model.
		/// </summary>
		/// <param name="result">Method result</param>
		/// <param name="message">Error message (if failed)</param>
		public AddonSyncMethodResult(AddonSyncMethodResultType result, string message = null)
		{
			// Message is optional and stays null when the caller passes no message.
			ResultCode = result;
			Message = message;
		}
	}

	/// <summary>
	/// Addon Sync: Saved Variables File Info
	/// </summary>
	public class AddonSavedVariableFileInfo : IDesktopAdapterModel
	{
		/// <summary>
		/// Name of the saved variable file
		/// </summary>
		public string Name { get; private set; }

		/// <summary>
		/// The file path to the saved variable file
		/// </summary>
		public string FileName { get; private set; }

		/// <summary>
		/// the total file size in bytes
		/// </summary>
		public long FileSizeInBytes { get; private set; }

		/// <summary>
		/// Sort value
		/// </summary>
		public string Sort { get; private set; }

		/// <summary>
		/// List of the different add-ons.
		/// </summary>
		public RelatedAddonInfo[] RelatedAddons { get; set; }

		/// <summary>
		/// Addon Sync: Saved Variables File Info Constructor
		/// </summary>
		public AddonSavedVariableFileInfo(FileInfo file, string sort, RelatedAddonInfo[] relatedAddons)
		{
			// Name drops both the directory and the extension, e.g. a full path ending in
			// "Foo.lua" gives "Foo"; FileName keeps the full path.
			Name = Path.GetFileNameWithoutExtension(file.FullName);
			FileName = file.FullName;
			// FileInfo.Length throws FileNotFoundException if the file does not exist when this
			// model is built, so the caller must pass an existing file.
			FileSizeInBytes = file.Length;
			Sort = sort;
			// The array is stored as given, not copied, and this property has a public setter, so
			// it can be replaced after construction.
			RelatedAddons = relatedAddons;
		}
	}

	/// <summary>
	/// Addon Sync: Group Info
	/// </summary>
	public class AddonSyncGroupInfo : IDesktopAdapterModel
	{
		/// <summary>
		/// The group's game instance ID
		/// </summary>
		[JsonProperty]
		public int GroupID { get; private set; }

		/// <summary>
		/// The name of the sync group
		/// </summary>
		[JsonProperty]
		public string GroupName { get; private set; }

		/// <summary>
		/// Hash of the last backup that was uploaded
		/// </summary>
		[JsonProperty]
		public long LastBackupFingerprint { get; private set; }

		/// <summary>
		/// Screen width of the machine that did the last backup
		/// </summary>
		[JsonProperty]
		public long LastBackupScreenWidth { get; private set; }

		/// <summary>
		/// Screen height of the machine that did the last backup
		/// </summary>
		[JsonProperty]
		public long LastBackupScreenHeight { get; private set; }

		/// <summary>
		/// Last date a backup was performed, Milliseconds since 1/1/1970
		/// </summary>
		[JsonProperty]
		public double LastBackupDate { get; private set; }

		/// <summary>
		/// Which game the group belongs to
		/// </summary>
		[JsonProperty]
		public int GameID { get; private set; }

		/// <summary>
		/// Constructor
		/// </summary>
		public AddonSyncGroupInfo(SyncedGameInstance instance)
		{
			// GroupID is the game instance's InstanceID, so a group and the profile built from the
			// same instance share that ID.
			GroupID = instance.InstanceID;
			GroupName = instance.InstanceName;
			LastBackupFingerprint = instance.LastBackupFingerprint;
			LastBackupScreenHeight = instance.LastBackupScreenHeight;
			LastBackupScreenWidth = instance.LastBackupScreenWidth;
			// This uses ToUnix, while the profile model uses ToUnixMs for the same LastBackupDate
			// field; values from the two models are only comparable if the two conversions use the
			// same unit. Negative results are clamped to 0 as with the profile dates.
			LastBackupDate = Math.Max(instance.LastBackupDate.ToUnix(), 0);
			GameID = instance.GameID;
		}
	}

	/// <summary>
	/// Game Instance Addon Update Count.
	/// </summary>
	public class GameInstanceAddonUpdateCount : IDesktopAdapterModel
	{
		/// <summary>
		/// Game instance identifier.
		/// </summary>
		public Guid GameInstanceID { get; set; }

		/// <summary>
		/// Update count.
		/// </summary>
		public int Count { get; set; }

		/// <summary>
		/// Game Instance Addon Update Count.
		/// </summary>
		/// <param name="gameInstanceID">Game instance identifier</param>
		/// <param name="count">Update count</param>
		public GameInstanceAddonUpdateCount(Guid gameInstanceID, int count)
		{
			// These properties have no JsonProperty attributes and public setters; their
			// serialized names follow the property names as written.
			GameInstanceID = gameInstanceID;
			Count = count;
		}
	}

	/// <summary>
	/// Addon Update Count.
	/// </summary>
	public class AddonUpdateCountInfo : IDesktopAdapterModel
	{
		/// <summary>
		/// Game identifier.
		/// </summary>
		public int GameID { get; set; }

		/// <summary>
		/// Update counts.
		/// </summary>
		public GameInstanceAddonUpdateCount[] UpdateCounts { get; set; }

		/// <summary>
		/// Addon Update Count.
		/// </summary>
		/// <param name="gameID">Game identifier</param>
		/// <param name="updateCounts">Update counts</param>
		public AddonUpdateCountInfo(int gameID, GameInstanceAddonUpdateCount[] updateCounts)
		{
			GameID = gameID;
			// The array is stored by reference; a null array is passed through to the interface as
			// null.
			UpdateCounts = updateCounts;
		}
	}
}
