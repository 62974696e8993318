/*
 * Install task that fetches the remote items of one addon service database when a refresh is
 * warranted. Run first asks the parent for the service's last-updated time and skips when the
 * service is down but a cache exists. It then skips when the cache has not expired and force is
 * off. Otherwise it downloads, pads the task to half a second, and returns the items; every skip
 * returns null.
 */
using System.Threading;
using Dratavo.Logging;
using Dratavo.Common;
using System.Diagnostics;
using Dratavo.Radium.Addons.Interfaces;
using Dratavo.Radium.InstallManagement;

namespace Dratavo.Radium.Base {
	public class UpdateRemoteBaseAddonServiceDatabase<TKeyType, TDatabaseType> : BaseInstallTask {
		// Fields...
		private readonly IBaseAddonServiceDatabase<TKeyType, TDatabaseType> _parent;
		/// <summary>
		/// When true, Run downloads even if the cache has not expired.
		/// </summary>
		private readonly bool _force;
		protected readonly LogCategory Logger;

		public UpdateRemoteBaseAddonServiceDatabase(
			IBaseAddonServiceDatabase<TKeyType, TDatabaseType> parent,
			LogCategory logCategory,
			bool force,
			InstallTaskReportsStatusType reportsStatus = InstallTaskReportsStatusType.None)
		: base(null, reportsStatus) {
			this._parent = parent;
			this._force = force;
			this.Logger = logCategory;
		}

		public override object Run() {
			// verify that we are allowed to update (check service first!!!)
			var lastUpdated = this._parent.GetServiceLastUpdated();
			// A missing last-updated time counts as the service being down; with no cache the task
			// still tries to download.
			var serviceDown = lastUpdated.HasValue == false;
			if(serviceDown && this._parent.HasCache()) {
				this.Logger.Warn("Service down and we have a cache. Skipping refresh.");
				return null;
			}

			var cacheTimeExpired = this._parent.IsCacheExpired();
			// force overrides only the expiry check, not the service-down check above.
			var skipUpdate = !this._force && !cacheTimeExpired;
			if(skipUpdate) {
				this.Logger.Debug("Database cache for " + this._parent.GetFriendlyName() + " not expired: skipping refresh.");
				return null;
			}

			var stopWatch = Stopwatch.StartNew();
			this.Logger.Info("Downloading updated cache", new { Database = this._parent. GetFriendlyName() });
			var remoteItems = this._parent.GetRemoteItems();
			stopWatch.Stop();
			// The format renders 1234 ms as "1,234.00".
			this.Logger.Info("Completed download of cache", new { Database = this._parent. GetFriendlyName(), Timing = stopWatch.ElapsedMilliseconds.ToString("###,##0.00") });

			// 500 ms artificial sleep time
			int sleepTime = 500 - (int)stopWatch.ElapsedMilliseconds;
			// For example, a 120 ms download sleeps 380 ms more, while a download of 500 ms or
			// longer does not sleep.
			if(sleepTime > 0) {
				Thread.Sleep(sleepTime);
			}

			return remoteItems;
		}
	}
}
