/*
 * Registers the mod services with Autofac. Everything is a single shared instance except the
 * folder repository and the JSON file wrapper, which get a new instance per resolve.
 */
using Autofac;
using Dratavo.Common.IO;
using Dratavo.Domain.Projects;
using Dratavo.Domain.Projects.Files;
using Dratavo.Radium.Addons;
using Dratavo.Radium.Mods.ModFolder;
using Dratavo.Radium.Minecraft.ModLoader;

namespace Dratavo.Radium.Mods
{
    public class ModsModule : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            builder.RegisterType<GameModSyncService>().As<IGameModSyncService>().SingleInstance();
            // Has no SingleInstance, so each call to the Func factory that GameModSyncService
            // receives from Autofac yields a fresh repository.
            builder.RegisterType<ModFolderRepository>().As<IModFolderRepository>();
            builder.RegisterType<JsonFile<InstalledModFileRecord>>().As<IJsonFile<InstalledModFileRecord>>();
            builder.RegisterType<ProfileImageService>().As<IProfileImageService>().SingleInstance();
            builder.RegisterType<ProjectUpdateService>().As<IProjectUpdateService>().SingleInstance();
            builder.RegisterType<ProjectFakeDownloadService>().As<IProjectFakeDownloadService>().SingleInstance();
            builder.RegisterType<ProjectRepository>().As<IProjectRepository>().SingleInstance();
            builder.RegisterType<InstalledModService>().As<IInstalledModService>().SingleInstance();
        }
    }
}
