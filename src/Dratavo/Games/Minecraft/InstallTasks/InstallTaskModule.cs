/*
 * Registers the Minecraft install tasks and their helpers with the Autofac container. The task
 * factory is one shared instance. On activation it is passed to
 * MinecraftInstallTaskFactory.SetInstance so that static callers can reach it. Every other type
 * keeps Autofac's default lifetime, so each resolve, including one made through a task's Factory
 * delegate, creates a new object.
 */
using Autofac;
using Dratavo.Domain.Minecraft.Launcher;
using Dratavo.Games.Minecraft.Installers;
using Dratavo.Radium.Core;
using Dratavo.Radium.InstallManagement;
using Dratavo.Radium.Minecraft;
using Dratavo.Domain.Minecraft.ModLoader;
using Dratavo.FenlaLia.Localization;
using Dratavo.Common.Extensions;
using Dratavo.Logging;
using FenlaLia.Contract.Modpack;


namespace Dratavo.Games.Minecraft.InstallTasks
{
    internal class InstallTaskModule : 
        Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            // AutoActivate builds the factory when the container is built, not on first resolve.
            // That means the static instance is already set before any code reads it.
            builder.RegisterType<MinecraftInstallTaskFactory>().As<IMinecraftInstallTaskFactory>().SingleInstance().AutoActivate().OnActivated(e => MinecraftInstallTaskFactory.SetInstance(e.Instance));
            builder.RegisterType<MinecraftModpackInstallerProvider>();
            builder.RegisterType<MinecraftInstallTask>();
            builder.RegisterType<MinecraftLauncherInstallTask>();
            builder.RegisterType<CloneModpackTask>();
            builder.RegisterType<ProfileInstallTask>();
            builder.RegisterType<MinecraftJavaRuntimeInstallTask>();
            builder.RegisterType<DeleteProfileInstallTask>();
            builder.RegisterType<TrimBackupsInstallTask>();
            builder.RegisterType<ModpackInstallTask>();
            builder.RegisterType<LaunchMinecraftTask>();
            builder.RegisterType<ModpackUpdateInstallTask>();
            builder.RegisterType<MinecraftInstanceImportInstallTask>();
            builder.RegisterType<LaunchVanillaMinecraftTask>();
            builder.RegisterType<MinecraftRepairInstallTask>();
            builder.RegisterType<DuplicateProfileInstallTask>();
            builder.RegisterType<Launcher.Profiles.LauncherProfilesHelper>();
        }
    }
}
