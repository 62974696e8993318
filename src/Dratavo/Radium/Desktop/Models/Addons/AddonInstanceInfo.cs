using Dratavo.AddOns;
using Dratavo.Radium.Addons;
using Dratavo.Radium.Desktop.Utility;
using Dratavo.Radium.Enumerations;
using System;

namespace Dratavo.Radium.Desktop.Models.Addons
{
	/// <summary>
	/// Represents an installable addon
	/// </summary>
	public class AddonInstanceInfo : AddonInfo, IModlistItem
	{
		/// <summary>
		/// Determines whether this instance is installed
		/// </summary>
		public bool IsInstalled { get; private set; }

		/// <summary>
		/// Gets a reference to the file that is installed
		/// </summary>
		public AddonFileInfo InstalledFile { get; private set; }

		/// <summary>
		/// Determines the instance of the game this addon is installed to, if any.
		/// </summary>
		public Guid GameInstanceID { get; private set; }

		/// <summary>
		/// Gets the date this addon was installed
		/// </summary>
		public DateTime DateInstalled { get; private set; }

		/// <summary>
		/// Gets the last date this addon was updated
		/// </summary>
		public DateTime DateUpdated { get; private set; }

		/// <summary>
		/// The type of file to install
		/// </summary>
		public FileType PreferredReleaseType { get; private set; }

		/// <summary>
		/// Gets whether or not this instance should auto update
		/// </summary>
		public bool? PreferenceAutoInstallUpdates { get; private set; }

		/// <summary>
		/// Gets whether or not this instance should be ignored from auto detection and browsing
		/// </summary>
		public bool PreferenceIsIgnored { get; private set; }

		/// <summary>
		/// Gets if this file is an alternate
		/// </summary>
		public bool PreferenceAlternateFile { get; private set; }

		/// <summary>
		/// Gets whether or not this addon is modified
		/// </summary>
		public bool IsModified { get; private set; }

		/// <summary>
		/// Determines if the working copy is present
		/// </summary>
		public bool IsWorkingCopy { get; private set; }

		/// <summary>
		/// Determines if the instance has update available
		/// </summary>
		public bool HasUpdate { get; private set; }

		/// <summary>
		/// Determines if the installed files are enabled
		/// </summary>
		public bool IsEnabled { get; private set; }

		/// <summary>
		/// True if this project matched a folder via fuzzy logic.
		/// </summary>
		public bool IsFuzzyMatch { get; private set; }

		/// <summary>
		/// Get filename
		/// </summary>
		public string FileName { get { return InstalledFile != null ? InstalledFile.FileNameOnDisk : null; } }

		/// <summary>
		/// Gets the full path
		/// </summary>
		public string FullPath { get; private set; }

		/// <summary>
		/// Gets the status
		/// </summary>
		public EAddOnStatus Status { get; private set; }

		/// <summary>
		/// Gets the status text
		/// </summary>
		public string StatusText { get; private set; }

		/// <summary>
		/// Gets the module folders this addon is installed to.
		/// </summary>
		public AddonInstanceModuleInfo[] ModuleFolders { get; private set; }

		/// <summary>
		/// Gets the latest file available for download
		/// </summary>
		public AddonFileInfo LatestFile { get; private set; }

		/// <summary>
		/// Determines whether or not the interface should allow this addon to open its folders.
		/// </summary>
		public bool SupportsBrowseFolder { get; private set; }

		/// <summary>
		/// Creates a new AddonInstanceInfo
		/// </summary>
		public AddonInstanceInfo(AddonInstance addon) :
			base(addon)
		{
			// LatestFile may be null on the source, so it is converted only when present and the
			// result stays null otherwise; it is stored last, after the other fields.
			var latestFile = (addon.LatestFile != null) ? addon.LatestFile.ToAddonFileInfo() : null;

			this.IsInstalled = addon.IsInstalled;
			// InstalledFile goes to the conversion with no null check, unlike LatestFile, so the
			// result for a missing installed file rests on what ToAddonFileInfo does with null.
			this.InstalledFile = addon.InstalledFile.ToAddonFileInfo();
			// A missing path becomes an empty string rather than null, so FullPath is never null
			// here.
			this.FullPath = (addon.FullPath != null) ? addon.FullPath.ToString() : "";
			// GameInstance is dereferenced without a check, so an addon without a game instance
			// cannot be wrapped.
			this.GameInstanceID = addon.GameInstance.Guid;
			this.DateInstalled = addon.DateInstalled;
			this.DateUpdated = addon.DateUpdated;
			this.PreferredReleaseType = addon.PreferenceReleaseType;
			this.PreferenceAutoInstallUpdates = addon.PreferenceAutoInstallUpdates;
			this.PreferenceIsIgnored = addon.PreferenceIsIgnored;
			this.PreferenceAlternateFile = addon.PreferenceAlternateFile;
			this.IsModified = addon.IsModified;
			this.IsWorkingCopy = addon.IsWorkingCopy;
			this.HasUpdate = addon.HasUpdate;
			this.IsEnabled = addon.IsEnabled;
			this.Status = addon.Status;
			this.StatusText = addon.StatusText;
			this.IsFuzzyMatch = addon.IsFuzzyMatch;
			// Module folders are taken once at construction; later changes to the addon's modules
			// are not reflected in this snapshot.
			this.ModuleFolders = addon.GetModuleInfos();
			this.LatestFile = latestFile;
			this.SupportsBrowseFolder = addon.SupportsBrowseFolder;
		}
	}
}
