/*
 * Declares a desktop adapter that announces when its plugin manager is initialized. It lets
 * callers check, enable or disable a plugin by name, with a flag for restarting.
 */
using Dratavo.Radium.Desktop.Framework;
using System;

namespace Dratavo.Radium.Desktop.Adapters
{
	public interface IPluginAdapter : IDesktopAdapter
	{
		event EventHandler PluginManagerInitialized;

		bool HasPluginEnabled(string name);

		void EnablePlugin(string name, bool restart);
		void DisablePlugin(string name, bool restart);
	}
}
