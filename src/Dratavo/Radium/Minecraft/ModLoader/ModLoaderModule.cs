/*
 * Registers ForgeSerialExecutionQueue with Autofac as one shared IForgeSerialExecutionQueue for
 * the whole container.
 */
using Autofac;
using AutoMapper;
using Dratavo.Radium.Addons;

namespace Dratavo.Radium.Minecraft.ModLoader
{
    internal class ModLoaderModule : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            builder.RegisterType<ForgeSerialExecutionQueue>().As<IForgeSerialExecutionQueue>().SingleInstance();
        }
    }
}
