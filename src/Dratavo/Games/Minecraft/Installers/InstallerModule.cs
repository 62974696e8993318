/*
 * Registers the five installer provider types with the Autofac container so each can be resolved
 * by its concrete type, with its constructor dependencies supplied by the container.
 */
using Autofac;
using Dratavo.Logging;

namespace Dratavo.Games.Minecraft.Installers
{
    
    #pragma warning disable IDE1006
    // ReSharper disable once InconsistentNaming
    internal class InstallerModule : Module
    #pragma warning restore IDE1006
    {
        protected override void Load(ContainerBuilder builder)
        {
            builder.RegisterType<ForgeJarInstallerProvider>();
            builder.RegisterType<ForgeInstallerProvider_v1>();
            builder.RegisterType<ForgeInstallerProvider_v2>();
            builder.RegisterType<NeoForgeInstallerProvider>();
            builder.RegisterType<FabricInstallerProvider>();
        }
    }
}
