using System;
using Dratavo.Domain.ModSync;
using Dratavo.Radium.AddonSync;

namespace Dratavo.Radium.Games
{
	/// <summary>
	/// The add-on sync part of the game instance: its sync profile and the transactions recorded
	/// for it.
	/// </summary>
	public abstract partial class GameInstance<TSelf, TAddon, TLocalDatabaseModel>
	{
		public CSyncProfile SyncProfile { get; set; }

		partial void InitializeSyncProfile()
		{
			if (SyncProfile == null)
			{
				SyncProfile = new CSyncProfile(Guid);
			}
		}

		partial void RecordSyncTransaction(SyncTransactionType type, int addonID, int fileID)
		{
			SyncProfile?.SaveTransaction(type, addonID, fileID);
		}
	}
}
