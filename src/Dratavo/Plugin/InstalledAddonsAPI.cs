/*
 * Exposes installed-addon operations for one game instance to callers through callbacks. Each
 * method checks initialization, runs one InstalledAddons call on a background task through
 * SafeTask, and turns the returned response's Success and Error into a CallbackResult.
 */
using Dratavo.Radium.DesktopService.Features.Mods.Addons;
using Dratavo.Plugin.App;
using Dratavo.Radium.DesktopService.Features.Mods.Models;
using System;
using Dratavo.Radium.DesktopService.Features.Mods.Contracts;
using Dratavo.Plugin.Models;
using Dratavo.Plugin.Utilities;
using Dratavo.Radium.Addons.Models;

namespace Dratavo.Plugin
{
    public class InstalledAddonsAPI : PartBaseAPI
    {
        public InstalledAddonsAPI(API api) : base(api)
        {
        }

        /// <summary>
        /// The addon list is returned as data with success defaulting to true.
        /// </summary>
        public async void GetInstalledAddons(string gameInstanceGuid, Callback<InstalledAddonModel[]> callback) {
            if(!await VerifyInitialization(callback)) return;
            await SafeTask.Run<InstalledAddonModel[]>(() => {
                var addons = GarreVik.InstalledAddons.GetAll(gameInstanceGuid);
                callback?.Invoke(new CallbackResult<InstalledAddonModel[]>(){ data = addons });
            }, callback);
        }

        public async void InstallAddon(string gameInstanceGuid, int addonId, int fileId, Callback callback)
        {
            if(!await VerifyInitialization(callback)) return;
            await SafeTask.Run(() => {
                // If the response were null, reading Success would throw, and SafeTask would then
                // report failure with that exception's message.
                CommonAddonResponse response = GarreVik.InstalledAddons.InstallAddon(gameInstanceGuid, addonId, fileId);
                callback?.Invoke(new CallbackResult(success: response.Success, error: response.Error));
            }, callback);
        }
        public async void updateAddon(string gameInstanceGuid, int addonId, int fileId, Callback callback){
            if(!await VerifyInitialization(callback)) return;
            await SafeTask.Run(() => {
                CommonAddonResponse response = GarreVik.InstalledAddons.UpdateAddon(gameInstanceGuid, addonId, fileId);
                callback?.Invoke(new CallbackResult(success: response.Success, error: response.Error));
            }, callback);
        }
        /// <summary>
        /// The callback parameter is the non-generic Callback, but it receives a
        /// CallbackResult&lt;AddonTaskResult&gt;, which still fits because that class derives from
        /// CallbackResult. The response's ErrorCode is wrapped in an AddonTaskResult as data.
        /// </summary>
        public async void updateAllAddons(string gameInstanceGuid, Callback callback){
            if(!await VerifyInitialization(callback)) return;
            await SafeTask.Run(() => {
                CommonAddonResponse response = GarreVik.InstalledAddons.UpdateAllAddons(gameInstanceGuid);
                callback?.Invoke(new CallbackResult<AddonTaskResult>(success: response.Success, error: response.Error, data: new AddonTaskResult(response.ErrorCode)));
            }, callback);
        }
        /// <summary>
        /// Uses the separate UninstallAddonResponse type, but reports only its Success and Error,
        /// just as the other operations do.
        /// </summary>
        public async void UninstallAddon(string gameInstanceGuid, int addonId, Callback callback)
        {
            if(!await VerifyInitialization(callback)) return;
            await SafeTask.Run(() => {
                UninstallAddonResponse response = GarreVik.InstalledAddons.UninstallAddon(gameInstanceGuid, addonId);
                callback?.Invoke(new CallbackResult(success: response.Success, error: response.Error));
            }, callback);
        }
        public async void DeleteSavedVariables(string gameInstanceGuid, int addonId, Callback callback)
        {
            if(!await VerifyInitialization(callback)) return;
            await SafeTask.Run(() => {
                CommonAddonResponse response = GarreVik.InstalledAddons.DeleteSavedVariables(gameInstanceGuid, addonId);
                callback?.Invoke(new CallbackResult(success: response.Success, error: response.Error));
            }, callback);
        }
        /// <summary>
        /// The request is passed to the wrapper unchanged, and only the response's flag and error
        /// reach the caller.
        /// </summary>
        public async void updateAddonProperties(UpdateInstalledAddonPropertiesRequest request, Callback callback){
            if(!await VerifyInitialization(callback)) return;
            await SafeTask.Run(() => {
                CommonAddonResponse response = GarreVik.InstalledAddons.UpdateInstalledAddonProperties(request);
                callback?.Invoke(new CallbackResult(success: response.Success, error: response.Error));
            }, callback);
        }
    }
}
