using Dratavo.Common.Base;
using Dratavo.Radium.Desktop.Framework;
using Dratavo.Radium.Desktop.Models.Overlay;
using Dratavo.Radium.Overlay.Hooking;
using Dratavo.Radium.Overlay.Networking;
using Dratavo.Radium.Plugins;
using System;
using System.ServiceModel;
using Dratavo.Common.Collections;

namespace Dratavo.Radium.Desktop.Adapters
{
	/// <summary>
	/// Class for interacting with all plugin configs
	/// </summary>
	public class PluginAdapter : IPluginAdapter, IDesktopAdapter
	{
		#region IPluginAdapter Members

		/// <summary>
		/// Raised after the plugin manager has been initialized.
		/// </summary>
		public event EventHandler PluginManagerInitialized;

		/// <summary>
		/// Initializes this instance.
		/// </summary>
		public void Initialize()
		{
			// Raised synchronously on the calling thread, so handlers run before Initialize
			// returns; this adapter does no setup of its own first.
			RaisePluginManagerInitialized();
		}

		/// <summary>
		/// Raises the <see cref="PluginManagerInitialized"/> event.
		/// </summary>
		private void RaisePluginManagerInitialized()
		{
			// Copying the delegate to a local first keeps a handler that unsubscribes on another
			// thread from leaving a null to invoke.
			EventHandler handle = PluginManagerInitialized;
			if (null != handle) handle(this, System.EventArgs.Empty);
		}

		/// <summary>
		/// Checks if the plugin is enabled
		/// </summary>
		/// <param name="name">The plugin name.</param>
		/// <returns>True if the plugin is enabled.</returns>
		public bool HasPluginEnabled( string name )
		{
			return PluginManager.Instance.IsPluginEnabled( name );
		}

		/// <summary>
		/// Enables the plugin.
		/// </summary>
		/// <param name="name">The name of the plugin to enable.</param>
		public void EnablePlugin( string name, bool restart )
		{
			// The second argument is always true here; callers cannot pass a different value
			// through this adapter.
			PluginManager.Instance.EnablePlugin(name, true, restart);
		}

		/// <summary>
		/// Disables the plugin.
		/// </summary>
		/// <param name="name">The name of the plugin to disable.</param>
		public void DisablePlugin( string name, bool restart )
		{
			// Unlike EnablePlugin, only the name and restart flag are passed on.
			PluginManager.Instance.DisablePlugin(name, restart);
		}

		#endregion
	}
}
