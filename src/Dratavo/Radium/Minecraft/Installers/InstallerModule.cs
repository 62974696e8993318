/*
 * Registers the Forge v1, Forge v2 and NeoForge installer providers as their own types with
 * Autofac, so the container can resolve them.
 */
using Autofac;
using Dratavo.Radium.Minecraft.Installers;

namespace Dratavo.Radium.Minecraft.Installers
{
    internal class InstallerModule : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            builder.RegisterType<ForgeInstallerProvider_v1>();
            builder.RegisterType<ForgeInstallerProvider_v2>();
            builder.RegisterType<NeoForgeInstallerProvider>();
        }
    }
}
