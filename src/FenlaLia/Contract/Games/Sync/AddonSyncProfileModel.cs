/*
 * Read-only snapshot of one game instance's sync state, filled by a single constructor call:
 * identity, readiness and backup flags, four user preferences, the last sync and backup times both
 * raw and preformatted, and the member computers.
 */
namespace FenlaLia.Contract.Games.Sync {
	/// <summary>
	/// Immutable sync state of one game instance as shown to the client; dates are Unix milliseconds.
	/// </summary>
	public class AddonSyncProfileModel {
		public string GameInstanceGuid { get; private set; }
		public int InstanceId { get; private set; }
		public string InstanceName { get; private set; }
		public bool IsReady { get; private set; }
		public bool IsConfigured { get; private set; }
		public bool IsBackupConfigured { get; private set; }
		public bool PreferenceAutoDelete { get; private set; }
		public bool PreferenceAutoSync { get; private set; }
		public bool PreferenceBackupSavedVariables { get; private set; }
		public bool PreferenceEnabled { get; private set; }
		/// <summary>
		/// Raw and display dates are passed in separately, and nothing here ties
		/// DisplayLastSyncDate to LastSyncDate, so a caller that changes one must supply the other
		/// too.
		/// </summary>
		public long LastSyncDate { get; private set; }
		public string DisplayLastSyncDate { get; private set; }
		public long LastBackupDate { get; private set; }
		public string DisplayLastBackupDate { get; private set; }
		public AddonSyncComputerModel[] Computers { get; private set; }

		public AddonSyncProfileModel(
			System.Guid gameInstanceGuid,
			int instanceId,
			string instanceName,
			bool isReady,
			bool isConfigured,
			bool isBackupConfigured,
			bool preferenceAutoDelete,
			bool preferenceAutoSync,
			bool preferenceBackupSavedVariables,
			bool preferenceEnabled,
			long lastSyncDate,
			string displayLastSyncDate,
			long lastBackupDate,
			string displayLastBackupDate,
			AddonSyncComputerModel[] computers
			) {

			// The guid is kept in its default string form: lowercase hex in 8-4-4-4-12 groups
			// joined by hyphens.
			GameInstanceGuid = gameInstanceGuid.ToString();
			InstanceId = instanceId;
			InstanceName = instanceName;
			IsReady = isReady;
			IsConfigured = isConfigured;
			IsBackupConfigured = isBackupConfigured;
			PreferenceAutoDelete = preferenceAutoDelete;
			PreferenceAutoSync = preferenceAutoSync;
			PreferenceBackupSavedVariables = preferenceBackupSavedVariables;
			PreferenceEnabled = preferenceEnabled;
			LastSyncDate = lastSyncDate;
			DisplayLastSyncDate = displayLastSyncDate;
			LastBackupDate = lastBackupDate;
			DisplayLastBackupDate = displayLastBackupDate;
			// The caller's array is kept rather than copied, so later changes to its elements show
			// through this otherwise immutable model.
			Computers = computers;
		}
	}
}
