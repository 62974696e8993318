/*
 * Autofac module that registers the task factory and the manager provider as single shared
 * instances. The concrete install task types use Autofac's default lifetime, so each resolve
 * yields a new task.
 */
using Autofac;

namespace Dratavo.Radium.InstallManagement
{
	internal class InstallTaskModule : Module
	{
		protected override void Load(ContainerBuilder builder)
		{
			builder.RegisterType<InstallTaskFactory>().As<IInstallTaskFactory>().SingleInstance();
			builder.RegisterType<DeleteFilesInstallTask>();
			builder.RegisterType<AddOnInstallTask>();
			builder.RegisterType<ProjectPrerequisitesInstallTask>();
			builder.RegisterType<ProjectInstallTask>();
			builder.RegisterType<GamePrerequisitesInstallTask>();
			builder.RegisterType<InstallTaskManagerProvider>().As<IInstallTaskManagerProvider>().SingleInstance();
		}
	}
}
