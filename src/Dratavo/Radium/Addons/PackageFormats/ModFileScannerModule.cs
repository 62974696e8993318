/*
 * Autofac module that registers the four package formats as IPackageFormat singletons and the
 * manager as a singleton. Autofac injects every IPackageFormat registration into
 * PackageFormatManager's enumerable.
 */
using System.ComponentModel.Composition;
using Autofac;
using Dratavo.Common;
using Dratavo.Domain.Settings;

namespace Dratavo.Radium.Addons.PackageFormats
{
	internal class ModFileScannerModule : Module
	{
		protected override void Load(ContainerBuilder builder)
		{
			builder.RegisterType<Folder>().As<IPackageFormat>().SingleInstance();
			builder.RegisterType<Cmod2>().As<IPackageFormat>().SingleInstance();
			builder.RegisterType<Mod>().As<IPackageFormat>().SingleInstance();
			builder.RegisterType<SingleFile>().As<IPackageFormat>().SingleInstance();

			builder.RegisterType<PackageFormatManager>().As<IPackageFormatManager>().SingleInstance();
		}
	}
}
