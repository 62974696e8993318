/*
 * Abstract base that keeps the shared GarreVikWrapper for subclasses and supplies an empty Dispose
 * that subclasses can override.
 */
using System;

namespace Dratavo.Plugin.App.Parts
{
    internal abstract class BaseWrapper : IDisposable
    {
        protected readonly GarreVikWrapper _appWrapper;

        public BaseWrapper(GarreVikWrapper appWrapper)
        {
            _appWrapper = appWrapper;
        }

        public virtual void Dispose()
        {
        }
    }
}
