using Autofac;
using Dratavo.Domain;

namespace Dratavo.Radium.AddonSync
{
    /// <summary>
    /// Module to register the classes for the add-on sync element.
    /// </summary>
    internal class AddonSyncModule : Autofac.Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            // Registered as a singleton and auto-activated so that the static SyncManager instance
            // is set when the container is built.
            builder.RegisterType<SyncManager>().As<ISyncManager>().SingleInstance().AutoActivate().OnActivated(e => SyncManager.SetInstance(e.Instance));
        }
    }
}
