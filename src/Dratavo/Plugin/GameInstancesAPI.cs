/*
 * Exposes game-instance queries and actions to callers through callbacks. Every method returns
 * early when VerifyInitialization fails, runs its wrapper call on a background task through
 * SafeTask, and reports either the wrapper's outcome or the caught exception's message to the
 * callback.
 */
using Dratavo.AddonService.DataModels.Client;
using Dratavo.Radium.Games;
using Dratavo.Plugin.App;
using Dratavo.Plugin.App.Parts;
using Dratavo.Radium.DesktopService.Features.Mods.Contracts;
using Dratavo.Radium.DesktopService.Features.Mods.Models;
using Dratavo.Plugin.Models;
using Dratavo.Plugin.Utilities;
using System;

namespace Dratavo.Plugin
{
    public class GameInstancesAPI : PartBaseAPI
    {
        GameInstancesWrapper DratavoGameInstances
        {
            get => GarreVik.GameInstances;
        }

        public GameInstancesAPI(API api) : base(api)
        {
        }

        /// <summary>
        /// Query results are returned with success left at the constructor default of true, so an
        /// empty or null array still counts as success.
        /// </summary>
        public async void GetGameInstancesByGuid(string[] guids, Callback<GameInstanceModel[]> callback) {
            if(!await VerifyInitialization(callback)) return;
            await SafeTask.Run<GameInstanceModel[]>(() => {
                var data = DratavoGameInstances.GetGameInstancesByGuid(guids);
                callback?.Invoke(new CallbackResult<GameInstanceModel[]>(){ data = data});
            }, callback);
        }

        public async void GetGameInstancesByGame(int gameId, Callback<GameInstanceModel[]> callback) {
            if(!await VerifyInitialization(callback)) return;
            await SafeTask.Run<GameInstanceModel[]>(() => {
                var data = DratavoGameInstances.GetGameInstancesByGame(gameId);
                callback?.Invoke(new CallbackResult<GameInstanceModel[]>(){ data = data});
            }, callback);
        }

        public async void GetGameInstances(Callback<GameInstanceModel[]> callback){
            if(!await VerifyInitialization(callback)) return;
            await SafeTask.Run<GameInstanceModel[]>(() => {
                var data = DratavoGameInstances.GetGameInstances(-1);
                callback?.Invoke(new CallbackResult<GameInstanceModel[]>(){ data = data});
            }, callback);
        }

        /// <summary>
        /// The wrapper's boolean decides success, and error stays empty when it is false.
        /// </summary>
        public async void RefreshGameInstance(string guid, Callback callback){
            if(!await VerifyInitialization(callback)) return;
            await SafeTask.Run(() => {
                bool success = DratavoGameInstances.RefreshGameInstance(guid);
                callback?.Invoke(new CallbackResult(success));
            }, callback);
        }

        public async void LaunchGameInstance(string guid, Callback callback){
            if(!await VerifyInitialization(callback)) return;
            await SafeTask.Run(() => {
                bool success = DratavoGameInstances.LaunchGameInstance(guid);
                callback?.Invoke(new CallbackResult(success));
            }, callback);
        }

        /// <summary>
        /// The callback is called from the wrapper's completion delegate, with its success flag and
        /// error text, and not when the task body returns.
        /// </summary>
        public async void RepairFolderPermissions(string guid, Callback callback) {
            if(!await VerifyInitialization(callback)) return;
            await SafeTask.Run(() => {
                DratavoGameInstances.RepairFolderPermissions(guid,(bool success, string error) => {
                    callback?.Invoke(new CallbackResult(success, error));
                });
            }, callback);
        }

        /// <summary>
        /// Reads the game list from the shared GameDatabase rather than from the wrapper. A null
        /// list is reported as success with null data.
        /// </summary>
        public async void GetSupportedGames(Callback<Game[]> callback) {
            if(!await VerifyInitialization(callback)) return;
            await SafeTask.Run<Game[]>(() => {
               var gamesSupportingAddons = GameDatabase.Instance.GamesSupportingAddons;
               callback?.Invoke(new CallbackResult<Game[]>(gamesSupportingAddons?.ToArray()));
            }, callback);
        }

        /// <summary>
        /// The request object is returned as data so the caller can see which properties it asked
        /// to change, together with the wrapper's success flag.
        /// </summary>
        public async void UpdateGameInstanceProperties(UpdateGameInstancePropertiesRequest options, Callback<object> callback) {
            if(!await VerifyInitialization(callback)) return;
            await SafeTask.Run<object>(() => {
                var success = DratavoGameInstances.UpdateGameInstanceProperties(options);
                callback?.Invoke(new CallbackResult<object>(success: success){ data = options });
            }, callback);
        }

        /// <summary>
        /// Reports success whenever ResetChildAddonPreferences returns without throwing.
        /// </summary>
        public async void ResetChildAddonPreferences(string guid, Callback callback){
            if(!await VerifyInitialization(callback)) return;
            await SafeTask.Run(() => {
                DratavoGameInstances.ResetChildAddonPreferences(guid);
                callback?.Invoke(new CallbackResult(true));
            }, callback);
        }

    }
}
