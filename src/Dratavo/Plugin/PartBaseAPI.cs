/*
 * Base class for the API parts: it keeps the owning API, forwards initialization checks to it, and
 * exposes the app's wrapper as GarreVik.
 */
using System;
using System.Threading.Tasks;

namespace Dratavo.Plugin
{
    public abstract class PartBaseAPI : IDisposable
    {
        protected readonly API _api;

        public PartBaseAPI(API api)
        {
            _api = api;
        }

        /// <summary>
        /// Both overloads defer entirely to the owning API, which decides whether initialization is
        /// complete and whether to report through the callback.
        /// </summary>
        protected async Task<bool> VerifyInitialization<T>(Callback<T> callback) {
            return await _api.VerifyInitialization<T>(callback);
        }

        protected async Task<bool> VerifyInitialization(Callback callback){
            return await _api.VerifyInitialization(callback);
        }

        /// <summary>
        /// Read from the API on each access, so parts always see the app instance that the API
        /// currently holds.
        /// </summary>
        internal App.GarreVikWrapper GarreVik
        {
            get => _api.App;
        }

        /// <summary>
        /// Does nothing here, and subclasses override it when they hold resources of their own.
        /// </summary>
        public virtual void Dispose()
        {
        }
    }
}
