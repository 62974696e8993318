/*
 * Autofac module that registers ForgeSerialExecutionQueue as the one shared
 * IForgeSerialExecutionQueue in the container.
 */
using Autofac;

namespace Dratavo.Games.Minecraft.ModLoader
{
	internal class ModLoaderModule : Module
	{
		protected override void Load(ContainerBuilder builder)
		{
			builder.RegisterType<ForgeSerialExecutionQueue>().As<IForgeSerialExecutionQueue>().SingleInstance();
		}
	}
}
