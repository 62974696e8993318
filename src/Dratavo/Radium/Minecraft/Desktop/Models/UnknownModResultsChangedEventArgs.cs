using Dratavo.Radium.Desktop.Framework;
using System;

namespace Dratavo.Radium.Minecraft.Desktop.Models
{
	/// <summary>
	/// Arguments passed along with an event triggered when the collection of unknown mods for an instance changes.
	/// </summary>
	public class UnknownModResultsChangedEventArgs : EventArgs, IDesktopAdapterModel
	{
		/// <summary>
		/// The reason for this mod query results change.
		/// </summary>
		public UnknownModResultsChangedReason Reason { get; private set; }

		/// <summary>
		/// The ID of the minecraft instance that these unknown mod results affect.
		/// </summary>
		public Guid GameInstanceID { get; private set; }

		/// <summary>
		/// The list of unknown mod results that were either just added, or updated, since the last queried results.
		/// </summary>
		public UnknownModResultInfo[] AddedOrUpdatedUnknownModResults { get; private set; }

		/// <summary>
		/// The list of names of unknown mod results that were either just deleted, since the last queried results.
		/// </summary>
		/// <remarks>
		/// This is a list of unknown mod result names, which are guaranteed to be unique within a single game instance
		/// </remarks>
		public string[] DeletedUnknownModResultNames { get; private set; }

		/// <summary>
		/// The arrays are stored as passed, without copying or null checks. Listeners should cope
		/// with either array being null or empty.
		/// </summary>
		public UnknownModResultsChangedEventArgs(UnknownModResultsChangedReason reason, Guid gameInstanceID, UnknownModResultInfo[] addedOrUpdatedUnknownModResults, string[] deletedUnknownModResultNames)
		{
			// Reason tells listeners why the results changed. Added or updated entries and deleted
			// names are both relative to the last queried results.
			Reason = reason;
			// GameInstanceID scopes the change, since deleted entries are matched by name and
			// names are only unique within one instance.
			GameInstanceID = gameInstanceID;
			AddedOrUpdatedUnknownModResults = addedOrUpdatedUnknownModResults;
			DeletedUnknownModResultNames = deletedUnknownModResultNames;
		}
	}
}
