/*
 * Exposes game detection to callers through callbacks. Each method first checks that the API is
 * initialized, then runs the detection wrapper's work on a background task through SafeTask, which
 * reports any exception to the same callback.
 */
using Dratavo.Radium.Addons.Enumerations;
using Dratavo.Plugin.App;
using Dratavo.Plugin.App.Parts;
using Dratavo.Radium.DesktopService.Features.Mods.Contracts;
using Dratavo.Radium.DesktopService.Features.Mods.Models;
using Dratavo.Plugin.Models;
using Dratavo.Plugin.Utilities;
using System.Threading.Tasks;

namespace Dratavo.Plugin
{
    public class GameDetectionAPI : PartBaseAPI
    {
        /// <summary>
        /// Reads the detection wrapper from the app on each access instead of caching it.
        /// </summary>
        GameDetectionWrapper CursrGameDetection {
            get {
                return GarreVik.GameDetection;
            }
        }

        public GameDetectionAPI(API api) : base(api)
        {
        }

        /// <summary>
        /// If the app already has a detection task running, this waits for it to finish before
        /// starting a new run. The callback gets success only after DetectGames returns.
        /// </summary>
        public async void DetectGames(bool isComprehensive, Callback callback) {
            if(!await VerifyInitialization(callback)) return;
            Task task = GarreVik.DetectGamesTask;
            if(task != null)
            {
                await task;
            }
            await SafeTask.Run(() => {
                CursrGameDetection.DetectGames(isComprehensive);
                callback?.Invoke(new CallbackResult<object>(){ success = true });
            }, callback);
        }

        public async void CancelDetectGames(Callback callback) {
            if(!await VerifyInitialization(callback)) return;
            await SafeTask.Run(() => {
                CursrGameDetection.CancelDetectGames();
                callback?.Invoke(new CallbackResult<object>(){ success = true });
            }, callback);
        }


        public async void AddGameFromPath(string path, Callback<AddGameFromPathResult> callback) {
            if(!await VerifyInitialization(callback)) return;
            await SafeTask.Run(() => {
                AddGameFromPathResult result = CursrGameDetection.AddGameFromPath(path);
                // Success needs a result whose Status is Success. The error text is the status
                // name even when the call succeeds.
                bool success = result != null && result?.Status == AddGameInstanceStatus.Success;
                // A new result object is built from the three fields, so when the wrapper returns
                // null, data still exists with all of its fields null.
                callback?.Invoke(new CallbackResult<AddGameFromPathResult>(){
                    success = success,
                    error = result?.Status.ToString(),
                    data = new AddGameFromPathResult()
                    {
                        Status = result?.Status,
                        GameID = result?.GameID,
                        GameInstanceGuid = result?.GameInstanceGuid
                    }
                });
            }, callback);
        }
    }
}
