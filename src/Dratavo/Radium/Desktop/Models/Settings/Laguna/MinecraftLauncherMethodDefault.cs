/*
 * Supplies UseNativeLauncher as the default MinecraftLauncherMethod through a read-only static
 * property.
 */
using Newtonsoft.Json;
using System.Xml.Serialization;

namespace Dratavo.Radium.Desktop.Models.Settings.Laguna
{
	public static class MinecraftLauncherMethodDefault
	{
		public static MinecraftLauncherMethod Value { get { return MinecraftLauncherMethod.UseNativeLauncher; } }
	}
}
