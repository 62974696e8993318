/*
 * Declares addon sync operations: running a sync and clearing sync state. It also covers managing
 * sync groups for a game: listing, creating, joining and leaving them, removing a computer, saving
 * backups and applying snapshots. The rest are updating preferences and reading the computer name.
 */
using System.Threading.Tasks;
using FenlaLia.Contract.Mods.Sync;
using Dratavo.Radium.DesktopService.Features.Mods.Contracts;
using Dratavo.Radium.DesktopService.Features.Mods.Models;

namespace Dratavo.AppService.Sync
{
	public interface IAddonSyncAppService
	{
		Task PerformSyncAsync();
		void CleanSyncState();
		AddonSyncGroupModel[] AddonSyncGetGroups(int gameId);
		Task<AddonSyncCreateGroupResponse> AddonSyncCreateGroupAsync(AddonSyncCreateGroupRequest request);
		Task<AddonSyncJoinGroupResponse> AddonSyncJoinGroupAsync(AddonSyncJoinGroupRequest request);
		Task<CommonAddonResponse> AddonSyncLeaveGroupAsync(AddonSyncLeaveGroupRequest request);
		Task<CommonAddonResponse> AddonSyncRemoveComputerAsync(AddonSyncRemoveComputerRequest request);
		Task<CommonAddonResponse> AddonSyncSaveBackupAsync(AddonSyncSaveBackupRequest request);
		Task<CommonAddonResponse> AddonSyncApplySnapshotAsync(AddonSyncApplySnapshotRequest request);
		/// <summary>
		/// Reports success as a bool, unlike the group operations that return a response object.
		/// </summary>
		bool AddonSyncUpdatePreferences(AddonSyncUpdatePreferencesRequest request);
		string GetComputerName();
	}
}
