using Dratavo.Common.Extensions;
using Dratavo.Radium.Addons;

namespace Dratavo.Radium.Minecraft
{
	/// <summary>
	/// Provides shared services and manages stateful instances within the application.
	/// </summary>
	public static class MinecraftManager
	{
		/// <summary>
		/// Initializes the MinecraftManager.
		/// </summary>
		public static void Initialize()
		{
			// The database loads run through TaskEx.TryRun, so a failure while loading the
			// catalogs does not propagate out of Initialize.
			TaskEx.TryRun(LoadDatabases);
		}

		/// <summary>
		/// Initializes the databases
		/// </summary>
		private static void LoadDatabases()
		{
			((BaseAddonServiceDatabase<int, BrowsableAddon>)MinecraftAddonDatabase.Instance).Initialize(false, true, true);
			// The addon database is cast to its base type so the base Initialize is called; unlike
			// the other two catalogs, it is passed false as its first argument.
			ModLoaderDatabase.Instance.Initialize(true, true, true);
			MinecraftVersionDatabase.Instance.Initialize(true, true, true);
		}

		/// <summary>
		/// Called when the application is shutting down.
		/// </summary>
		public static void Shutdown()
		{
		}
	}
}
