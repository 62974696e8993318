/*
 * Takes a snapshot of one game instance's identity, install path, preferences, sync profile and
 * status flags into a model with private setters, for serialization with Json.NET. The constructor
 * copies every value from the IGameInstance once. Later changes to that instance do not show up
 * here until a new GameInstanceInfo is built. The image URL comes from the caller rather than from
 * the instance.
 */
using Dratavo.AddOns;
using Dratavo.Radium.Desktop.Framework;
using Dratavo.Radium.Desktop.Utility;
using Newtonsoft.Json;
using System;

namespace Dratavo.Radium.Desktop.Models.Addons
{
	public class GameInstanceInfo : IDesktopAdapterModel
	{
		/// <summary>
		/// JsonProperty lets Json.NET set this private setter when deserializing. GameVersion,
		/// Token, IsValid and HasSufficientPermissions lack the attribute, so they are written out
		/// but not read back.
		/// </summary>
		[JsonProperty]
		public Guid Guid { get; private set; }

		[JsonProperty]
		public string Name { get; private set; }

		[JsonProperty]
		public string ImageUrl { get; private set; }

		/// <summary>
		/// Ignore drops the field from the JSON when the instance has no install path, that is,
		/// when the path is null.
		/// </summary>
		[JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
		public string InstallPath { get; private set; }

		[JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
		public int GameID { get; private set; }

		[JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
		public bool IsEnabled { get; private set; }

		[JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
		public FileType PreferenceReleaseType { get; private set; }

		[JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
		public bool PreferenceAlternateFile { get; private set; }

		[JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
		public bool PreferenceQuickDeleteLibraries { get; private set; }

		[JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
		public bool PreferenceDeleteSavedVariables { get; private set; }

		[JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
		public bool PreferenceProcessFileCommands { get; private set; }

		[JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
		public bool PreferenceAutoInstallUpdates { get; private set; }

		[JsonProperty]
		public AddonSyncProfileInfo SyncProfile { get; private set; }

		public string GameVersion { get; private set; }

		[JsonProperty]
		public bool IsBusy { get; private set; }

		public InstallTokenInfo Token { get; private set; }

		public bool IsValid { get; private set; }

		public bool HasSufficientPermissions { get; private set; }

		/// <summary>
		/// Every property except Token is filled from the instance. Token keeps its default null.
		/// </summary>
		public GameInstanceInfo(IGameInstance instance, string imageUrl)
		{
			this.Guid = instance.Guid;
			this.Name = instance.Name;
			this.ImageUrl = imageUrl;
			this.InstallPath = instance.InstallPath;
			// GameID is filled from the instance's GameTypeID, not from an instance-specific
			// number.
			this.GameID = instance.GameTypeID;
			this.IsEnabled = instance.IsEnabled;
			this.PreferenceReleaseType = instance.PreferenceReleaseType;
			this.PreferenceAlternateFile = instance.PreferenceAlternateFile;
			this.PreferenceQuickDeleteLibraries = instance.PreferenceQuickDeleteLibraries;
			this.PreferenceDeleteSavedVariables = instance.PreferenceDeleteSavedVariables;
			this.PreferenceProcessFileCommands = instance.PreferenceProcessFileCommands;
			this.PreferenceAutoInstallUpdates = instance.PreferenceAutoInstallUpdates;
			this.IsBusy = instance.IsBusy;
			this.GameVersion = instance.GameVersion;
			// The null check means ToAddonSyncProfileInfo is only reached when a profile exists.
			// Without one, SyncProfile stays null and is still written as null, since its
			// attribute does not ignore nulls.
			this.SyncProfile = (instance.SyncProfile != null) ? instance.SyncProfile.ToAddonSyncProfileInfo() : null;

			this.IsEnabled = instance.IsEnabled;
			this.IsValid = instance.IsValid;
			this.HasSufficientPermissions = instance.HasSufficientPermissions;
		}
	}
}
