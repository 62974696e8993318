/*
 * Registers the application services and their mappers, validators and factories with an Autofac
 * container, so consumers can resolve each one by its interface. Every registration is
 * SingleInstance, so one instance per container serves all resolves, and any state it keeps is
 * shared by all callers. Load runs once the module is registered with a ContainerBuilder.
 */
using Autofac;
using Dratavo.AppService.GamePrerequisites;
using Dratavo.AppService.Minecraft;
using Dratavo.AppService.Minecraft.Profile;
using Dratavo.AppService.Modpack;
using Dratavo.AppService.Modpacks;
using Dratavo.AppService.Mods;
using Dratavo.AppService.Operation;
using Dratavo.AppService.Sync;
using Dratavo.Domain.Minecraft.Profile;
using Dratavo.Radium.Minecraft.Profile;

namespace Dratavo.AppService
{
	public class AppServiceModule : Module
	{
		/// <summary>
		/// Autofac builds each singleton on its first resolve, not here, so the order of these
		/// lines does not matter; registering the same interface twice would make the later line
		/// the default.
		/// </summary>
		protected override void Load(ContainerBuilder builder)
		{
			builder.RegisterType<CustomProfileAppService>().As<ICustomProfileAppService>().SingleInstance();
			builder.RegisterType<CustomProfileNameValidator>().As<ICustomProfileNameValidator>().SingleInstance();
			builder.RegisterType<ModpacksAppService>().As<IModpacksAppService>().SingleInstance();
			builder.RegisterType<ModpackInstanceMapper>().As<IModpackInstanceMapper>().SingleInstance();
			builder.RegisterType<ProjectOperationItemMapper>().As<IProjectOperationItemMapper>().SingleInstance();
			
			builder.RegisterType<MinecraftAppService>().As<IMinecraftAppService>().SingleInstance();
			builder.RegisterType<MinecraftInstanceMapper>().As<IMinecraftInstanceMapper>().SingleInstance();

			builder.RegisterType<AddonSyncAppService>().As<IAddonSyncAppService>().SingleInstance();

			builder.RegisterType<InstalledModsAppService>().As<IInstalledModsAppService>().SingleInstance();
			builder.RegisterType<InstalledModMapper>().As<IInstalledModMapper>().SingleInstance();
			builder.RegisterType<ModFileMapper>().As<IModFileMapper>().SingleInstance();
			builder.RegisterType<MinecraftSettingsService>().As<IMinecraftSettingsService>().SingleInstance();
			builder.RegisterType<MinecraftSettingsFactory>().As<IMinecraftSettingsFactory>().SingleInstance();
			builder.RegisterType<GamePrerequisitesAppService>().As<IGamePrerequisitesAppService>().SingleInstance();
		}
	}
}
