/*
 * Registers the adapter with Autofac as a clonable adapter, the prototype that per-instance
 * adapters are cloned from.
 */
using Autofac;
using Dratavo.Radium.Games.GameInstanceGameAdapters;

namespace Dratavo.Games.Hytale
{
	public class HytaleModule : Module
	{
		protected override void Load(ContainerBuilder builder)
		{
			builder.RegisterType<GameInstanceGameAdapterHytale>().As<IClonableGameInstanceGameAdapter>();
		}
	}
}
