using System;
using Dratavo.Radium.Desktop.Framework;
using Dratavo.Radium.InstallManagement;

namespace Dratavo.Radium.Desktop.Models.Addons
{
	/// <summary>
	/// Raised when an install task ends; Reason says how, and Instance is set only when the caller
	/// supplies one.
	/// </summary>
	public class AddonInstallTaskCompletedEventArgs : EventArgs, IDesktopAdapterModel
	{
		public InstallTaskCompletionReason Reason { get; set; }
		
		public String Message { get; set; }
		
		public AddonInfo AddonInfo { get; set; }
		
		public AddonInstanceInfo Instance { get; set; }
		
		public Guid GameInstanceID { get; set; }

		#region Constructor

		/// <summary>
		/// 	Initializes a new instance of the <see cref="AddonInstallTaskCompletedEventArgs" /> class.
		/// </summary>
		/// <param name="reason">The reason.</param>
		/// <param name="message">The message.</param>
		/// <param name="addon">The addonInfo.</param>
		/// <param name="gameInstanceID">The game instance ID.</param>
		/// <param name="instance">The instance.</param>
		public AddonInstallTaskCompletedEventArgs(InstallTaskCompletionReason reason, String message, AddonInfo addon, Guid gameInstanceID, AddonInstanceInfo instance = null) {
			Reason = reason;
			Message = message;
			AddonInfo = addon;
			Instance = instance;
			GameInstanceID = gameInstanceID;
		}
		#endregion
	}

	/// <summary>
	/// One progress update for a single add-on install; GameInstanceID is nullable, so an update
	/// can carry no game instance.
	/// </summary>
	public class AddonInstallTaskProgressChangedItem : IDesktopAdapterModel
	{
		
		public InstallTaskProgressReason Reason { get; private set; }
		
		public Int32 AddonID { get; private set; }
		
		public Guid? GameInstanceID { get; private set; }
		
		public InstallTokenInfo Token { get; private set; }

		#region Constructor

		/// <summary>
		/// 	Initializes a new instance of the <see cref="AddonInstallTaskProgressChangedItem" /> class.
		/// </summary>
		/// <param name="reason">The reason.</param>
		/// <param name="addonID">The addon ID.</param>
		/// <param name="gameInstanceID">The game instance ID.</param>
		/// <param name="token">The token.</param>
		public AddonInstallTaskProgressChangedItem(InstallTaskProgressReason reason, Int32 addonID, Guid? gameInstanceID, InstallTokenInfo token) {
			Reason = reason;
			AddonID = addonID;
			GameInstanceID = gameInstanceID;
			Token = token;
		}
		#endregion
	}

	/// <summary>
	/// Batches several progress updates into one event so handlers process them together.
	/// </summary>
	public class AddonInstallTaskProgressChangedEventArgs : EventArgs, IDesktopAdapterModel
	{
		
		public AddonInstallTaskProgressChangedItem[] Items { get; set; }

		#region Constructor

		/// <summary>
		/// 	Initializes a new instance of the <see cref="AddonInstallTaskProgressChangedEventArgs" /> class.
		/// </summary>
		/// <param name="items">The items.</param>
		public AddonInstallTaskProgressChangedEventArgs(AddonInstallTaskProgressChangedItem[] items) {
			// The array is stored as passed, not copied, so later changes by the caller show
			// through.
			Items = items;
		}
		#endregion
	}
}
