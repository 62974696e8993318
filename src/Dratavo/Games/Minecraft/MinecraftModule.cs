/*
 * Maps each implementation to the interface its consumers ask for, so that resolving an interface
 * from an Autofac container yields the matching service. Most types are created lazily on first
 * resolve and then reused. The exceptions are the mod loader repository, which is built as soon as
 * the container is built and also published through a static, and the game specifications service,
 * which is passed in already constructed. Three nested modules add their registrations after this
 * module's own.
 */
using Autofac;
using Autofac.Builder;
using Autofac.Core;
using Dratavo.Domain.Games;
using Dratavo.Domain.Games.Specifications;
using Dratavo.Domain.Minecraft.Launcher;
using Dratavo.Domain.Minecraft.ModLoader;
using Dratavo.Domain.Modpacks;
using Dratavo.Domain.Modpacks.Projects;
using Dratavo.Domain.Projects.Files;
using Dratavo.Domain.Settings;
using Dratavo.Games.Core.Specifications;
using Dratavo.Games.Minecraft.Installers;
using Dratavo.Games.Minecraft.InstallTasks;
using Dratavo.Games.Minecraft.Launcher;
using Dratavo.Games.Minecraft.ModLoader;
using Dratavo.Games.Minecraft.Modpack;
using Dratavo.Games.Minecraft.Modpack.Backup;
using Dratavo.Games.Minecraft.Mapping.KeyBinding;
using Dratavo.Games.Minecraft.PeriodicTasks;
using Dratavo.Games.Minecraft.Specifications;
using Dratavo.Plugin.Analytics;
using Dratavo.Radium.Addons;
using Dratavo.Radium.Minecraft;
using Dratavo.Radium.Minecraft.Launcher;
using Dratavo.Logging;
using Dratavo.Server.Communication;
using Dratavo.Domain.Minecraft.Version;
using Dratavo.Common.Extensions;

namespace Dratavo.Games.Minecraft
{
	/// <summary>
	/// Registers this game's services. Nearly all are container-wide singletons, so any state they
	/// hold is shared by every consumer.
	/// </summary>
	public class MinecraftModule : Module
	{
		/// <summary>
		/// Autofac calls Load once, when this module is registered on a container builder; the
		/// calls here only record registrations and construct nothing, apart from the
		/// GameSpecificationsService built inline below.
		/// </summary>
		protected override void Load(ContainerBuilder builder)
		{
			// AutoActivate builds the repository when the container is built, and OnActivated
			// publishes it through the static SetInstance, so static callers see the same
			// singleton.
			builder.RegisterType<ModLoaderRepository>()
				.As<IModLoaderRepository>()
				.SingleInstance()
				.AutoActivate()
				.OnActivated(e => ModLoaderRepository.SetInstance(e.Instance)
				);

			builder.RegisterType<ModpackUpdateChecker>()
				.As<IModpackUpdateChecker>()
				.SingleInstance();

			// Exposed only as IMinecraftVersionRepository, so resolved callers reach the explicit
			// interface members that forward to the base cache, and the cached versions are shared
			// by every consumer.
			builder.RegisterType<MinecraftVersionDatabase>()
				.As<IMinecraftVersionRepository>()
				.SingleInstance();

			builder.RegisterType<InstallModpackService>()
				.As<IInstallModpackService>()
				.SingleInstance();

			builder.RegisterType<MinecraftPeriodicTasks>()
				.As<IMinecraftPeriodicTasks>()
				.SingleInstance();

			// MinecraftLauncherService receives this check in its constructor and uses it for
			// IsValidLauncherFolder.
			builder.RegisterType<LauncherFolderValidityCheck>()
				.As<ILauncherFolderValidityCheck>()
				.SingleInstance();

			builder.RegisterType<ModpackStatsService>()
				.As<IModpackStatsService>()
				.SingleInstance();

			builder.RegisterType<KeyBindingMapper>()
				.As<IKeyBindingMapper>()
				.SingleInstance();

			builder.RegisterType<ModpackOptionsService>()
				.As<IModpackOptionsService>()
				.SingleInstance();
			
			builder.RegisterType<ProjectEnabler>()
				.As<IConcreteProjectEnabler>()
				.SingleInstance();

			builder.RegisterType<ModFileAnalyzer>()
				.As<IGameModFileAnalyzer>()
				.SingleInstance();

			builder.RegisterType<Modpack.ModpackNameSanitizer>()
				.As<IConcreteModpackNameSanitizer>()
				.SingleInstance();

			builder.RegisterType<MinecraftModpackInstallService>()
				.As<IMinecraftModpackInstallService>()
				.SingleInstance();

			builder.RegisterType<Modpack.Import.MinecraftModpacksImportService>()
				.As<Radium.Modpacks.Import.IConcreteModpacksImportService>()
				.SingleInstance();

			builder.RegisterType<Export.ModpacksExportService>()
				.As<Domain.Modpacks.Export.IConcreteModpacksExportService>()
				.SingleInstance();

			builder.RegisterType<Export.ExportStrategy>()
				.As<Radium.Modpacks.Export.IConcreteExportStrategy>()
				.SingleInstance();

			// Registered only as its concrete type, so consumers must depend on
			// BackupFolderNameParser itself.
			builder.RegisterType<BackupFolderNameParser>()
				.SingleInstance();

			builder.RegisterType<FakeLuxorProjectDownloadService>()
				.As<IFakeLuxorProjectDownloadService>()
				.SingleInstance();

			builder.RegisterType<MinecraftContentWatcher>()
				.As<IMinecraftContentWatcher>()
				.SingleInstance();

			// The same single instance is injected into MinecraftLauncherService and into any
			// other service that asks for IMinecraftInstanceService.
			builder.RegisterType<MinecraftInstanceService>()
				.As<IMinecraftInstanceService>()
				.SingleInstance();

			builder.RegisterType<MinecraftLauncherDownloadUrlResolver>()
				.As<IMinecraftLauncherDownloadUrlResolver>()
				.SingleInstance();

			// As a single instance, its IsValid flag is shared by all consumers, so a CheckInstall
			// run from one caller changes what every other caller reads.
			builder.RegisterType<MinecraftLauncherService>()
				.As<IMinecraftLauncherService>()
				.SingleInstance();

			builder.RegisterType<MinecraftPathResolver>()
				.As<IMinecraftPathResolver>()
				.SingleInstance();

			// MinecraftLauncherService calls this validator only while the network manager reports
			// offline.
			builder.RegisterType<MCLauncherInstallationValidator>()
				.As<IMCLauncherInstallationValidator>()
				.SingleInstance();

			// If ResolveLauncherTypes throws, MinecraftLauncherService.GetLauncherType logs the
			// error and falls back to the Classic launcher.
			builder.RegisterType<MinecraftLauncherTypesResolver>()
				.As<IMinecraftLauncherTypesResolver>()
				.SingleInstance();

			builder.RegisterType<ModloaderInstallService>()
				.As<IModloaderInstallService>()
				.SingleInstance();

			// A prebuilt instance, so Autofac doesn't construct it.
			builder.RegisterInstance(new Games.Core.Specifications.GameSpecificationsService(GameId.Minecraft, new GameSpecifications()))
				.As<IConcreteGameSpecificationsService>()
				.SingleInstance();

			builder.RegisterType<MinecraftCustomSkinRepository>()
				.As<IMinecraftCustomSkinRepository>()
				.SingleInstance();

			builder.RegisterType<MinecraftServerRepository>()
				.As<IMinecraftServerRepository>()
				.SingleInstance();

			// The nested modules register after this module's own registrations. A type registered
			// again there wins as the default under Autofac's last-registration rule.
			builder.RegisterModule<InstallTaskModule>();
			builder.RegisterModule<InstallerModule>();
			builder.RegisterModule<ModLoaderModule>();
		}
	}
}
