/*
 * Registers FingerprintService with Autofac as the one shared IFingerprintService instance for the
 * whole container.
 */
using Autofac;

namespace Dratavo.Radium.Mods.Fingerprinting
{
    public class FingerprintModule : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            builder.RegisterType<FingerprintService>()
                .As<IFingerprintService>()
                .SingleInstance();
        }
    }
}
