using Dratavo.Plugin.App.Parts;
using Dratavo.Plugin.Models;
using Dratavo.Plugin.Utilities;
using Dratavo.Radium.DesktopService.Features.Mods.Contracts;
using Dratavo.Radium.DesktopService.Features.Mods.Models;
using Dratavo.Radium.DesktopService.Features.Mods.Settings.Global;
using System;

namespace Dratavo.Plugin
{
    /// <summary>	Supports synchronizing addons between computers. </summary>

    public class AddonSyncAPI : PartBaseAPI
    {
        #region Properties
        /// <summary>
        /// Resolved on every access, so calls always reach whatever wrapper GarreVik currently
        /// holds rather than one captured at construction.
        /// </summary>
        AddonSyncWrapper AddonSync => GarreVik.AddonSync;

        #endregion

        #region Constructors

        /// <summary>	Constructor. </summary>
        ///
        /// <param name="api">	The API. </param>

        public AddonSyncAPI(API api) : base(api)
        {}

        #endregion

        #region Public Methods

        /// <summary>	Updates the client session info and syncs when a token is present. </summary>
        ///
        /// <param name="clientInfo">	The client info. </param>
        /// <param name="callback">  	The callback. </param>

        public async void UpdateClientSessionInfo(UserClientInfo clientInfo, Callback callback)
        {
            // Returns early when the app is not initialized; VerifyInitialization takes the
            // callback, so any failure answer goes out from there.
            if (!await VerifyInitialization(callback)) return;

            // SafeTask.Run is also handed the callback, so an exception thrown inside the work can
            // still be reported to the caller instead of vanishing in this async void method.
            await SafeTask.Run(() =>
            {
                GarreVik.UpdateClientSessionInfo(clientInfo);
                // A sync runs only when a token is present; a null clientInfo or an empty token
                // updates the session info and skips the sync.
                if (!String.IsNullOrEmpty(clientInfo?.Token))
                {
                    AddonSync.PerformSync();
                }
                // Success is reported after the sync call returns, so the callback waits for the
                // whole sync.
                callback?.Invoke(new CallbackResult(true));
            }, callback);
        }

        /// <summary>	Updates the sync preferences. </summary>
        ///
        /// <param name="options"> 	The preferences. </param>
        /// <param name="callback">	The callback. </param>

        public async void UpdatePreferences(AddonSyncUpdatePreferencesRequest options, Callback<Object> callback)
        {
            if (!await VerifyInitialization(callback)) return;

            await SafeTask.Run(() =>
            {
                // The request object is echoed back as data whatever the outcome, so the caller
                // receives its own options along with the success flag.
                Boolean success = AddonSync.AddonSyncUpdatePreferences(options);
                callback?.Invoke(new CallbackResult<Object>(success, "") { data = options });
            }, callback);
        }

        /// <summary>	Gets the sync groups for a game. </summary>
        ///
        /// <param name="gameId">  	Identifier for the game. </param>
        /// <param name="callback">	The callback. </param>

        public async void GetGroups(Int32 gameId, Callback<AddonSyncGroupModel[]> callback)
        {
            // Unlike the session and preference methods, this and the other group methods do not
            // wait for initialization first.
            await SafeTask.Run(() =>
            {
                callback?.Invoke(new CallbackResult<AddonSyncGroupModel[]>(AddonSync.AddonSyncGetGroups(gameId)));
            }, callback);
        }

        /// <summary>	Creates a sync group. </summary>
        ///
        /// <param name="guid">	   	Unique identifier of the game instance. </param>
        /// <param name="name">	   	The name. </param>
        /// <param name="callback">	The callback. </param>

        public async void CreateGroup(String guid, String name, Callback callback)
        {
            await SafeTask.Run(() =>
            {
                // The game instance guid and the name are wrapped into a create request; the
                // response's own success flag and error text are passed through unchanged.
                AddonSyncCreateGroupResponse response = AddonSync.AddonSyncCreateGroup(new AddonSyncCreateGroupRequest { GameInstanceGuid = guid, Name = name });
                callback?.Invoke(new CallbackResult(response.Success, response.Error));
            }, callback);
        }

        /// <summary>	Joins a sync group. </summary>
        ///
        /// <param name="args">	   	The join request. </param>
        /// <param name="callback">	The callback. </param>

        public async void JoinGroup(AddonSyncJoinGroupRequest args, Callback callback)
        {
            await SafeTask.Run(() =>
            {
                AddonSyncJoinGroupResponse response = AddonSync.AddonSyncJoinGroup(args);
                callback?.Invoke(new CallbackResult(response.Success, response.Error));
            }, callback);
        }

        /// <summary>	Leaves a sync group. </summary>
        ///
        /// <param name="guid">	   	Unique identifier of the game instance. </param>
        /// <param name="callback">	The callback. </param>

        public async void LeaveGroup(String guid, Callback callback)
        {
            await SafeTask.Run(() =>
            {
                CommonAddonResponse response = AddonSync.AddonSyncLeaveGroup(new AddonSyncLeaveGroupRequest { GameInstanceGuid = guid });
                callback?.Invoke(new CallbackResult(response.Success, response.Error));
            }, callback);
        }

        /// <summary>	Removes a computer from a sync group. </summary>
        ///
        /// <param name="guid">		  	Unique identifier of the game instance. </param>
        /// <param name="computerGuid">	Unique identifier of the computer. </param>
        /// <param name="callback">	  	The callback. </param>

        public async void RemoveComputer(String guid, String computerGuid, Callback callback)
        {
            await SafeTask.Run(() =>
            {
                CommonAddonResponse response = AddonSync.AddonSyncRemoveComputer(new AddonSyncRemoveComputerRequest { GameInstanceGuid = guid, ComputerGuid = computerGuid });
                callback?.Invoke(new CallbackResult(response.Success, response.Error));
            }, callback);
        }

        /// <summary>	Saves a backup. </summary>
        ///
        /// <param name="guid">	   	Unique identifier of the game instance. </param>
        /// <param name="callback">	The callback. </param>

        public async void SaveBackup(String guid, Callback callback)
        {
            await SafeTask.Run(() =>
            {
                CommonAddonResponse response = AddonSync.AddonSyncSaveBackup(new AddonSyncSaveBackupRequest { GameInstanceGuid = guid });
                callback?.Invoke(new CallbackResult(response.Success, response.Error));
            }, callback);
        }

        /// <summary>	Applies the sync snapshot. </summary>
        ///
        /// <param name="guid">	   	Unique identifier of the game instance. </param>
        /// <param name="callback">	The callback. </param>

        public async void ApplySnapshot(String guid, Callback callback)
        {
            await SafeTask.Run(() =>
            {
                CommonAddonResponse response = AddonSync.AddonSyncApplySnapshot(new AddonSyncApplySnapshotRequest { GameInstanceGuid = guid });
                callback?.Invoke(new CallbackResult(response.Success, response.Error));
            }, callback);
        }

        /// <summary>	Restores a backup. </summary>
        ///
        /// <param name="guid">		  	Unique identifier of the game instance. </param>
        /// <param name="computerGuid">	Unique identifier of the computer. </param>
        /// <param name="callback">	  	The callback. </param>

        public async void RestoreBackup(String guid, String computerGuid, Callback callback)
        {
            await SafeTask.Run(() =>
            {
                // Only the game instance guid goes into the restore request; computerGuid is
                // accepted but not placed in it.
                CommonAddonResponse response = AddonSync.AddonSyncRestoreBackup(new AddonSyncRestoreBackupRequest { GameInstanceGuid = guid });
                callback?.Invoke(new CallbackResult(response.Success, response.Error));
            }, callback);
        }

        /// <summary>	Gets the computer name. </summary>
        ///
        /// <param name="callback">	The callback. </param>

        public async void GetComputerName(Callback<String> callback)
        {
            await SafeTask.Run(() =>
            {
                // The computer name is passed straight to the callback result constructor.
                callback?.Invoke(new CallbackResult<String>(AddonSync.GetComputerName()));
            }, callback);
        }

        #endregion
    }
}
