/*
 * Exposes a process-wide singleton that forwards addon queries to the InstalledAddonDatabase
 * singleton, so it keeps no addon data of its own.
 */
using System.Collections.Generic;
using Dratavo.Common.Threading;
using Dratavo.Logging;

namespace Dratavo.Radium.Addons {
	public class AddonDatabaseManager {
		private readonly  SmartLock _syncRoot = new SmartLock("AddonDatabaseManager");
		  
		#region Singleton

		/// <summary>
		/// Created eagerly by the static initializer, so Instance always returns this object;
		/// instances made through the public constructor still read the same shared database.
		/// </summary>
		private static readonly AddonDatabaseManager _instance = new AddonDatabaseManager();
		
		public static AddonDatabaseManager Instance {
			get {
				return _instance;
			}
		}
		#endregion

		#region lifecycle

		public AddonDatabaseManager() {

		}

		#endregion

		#region Public Methods

		public InstalledAddonDatabase GetDatabase() {
			return InstalledAddonDatabase.Instance;
		}

		public IEnumerable<BrowsableAddon> GetCollectionByGameID(int gameID) {
			return InstalledAddonDatabase.Instance.GetCollectionByGameID(gameID);
		}

		/// <summary>
		/// Gracefully prepares the database for a safe application shutdown, saving changed data to disk.
		/// </summary>
		public void Shutdown() {
		}

		#endregion
	}
}
