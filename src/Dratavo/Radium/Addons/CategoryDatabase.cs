/*
 * Holds one process-wide cache of categories keyed by Id, filled from the addon service client
 * through the base class's update tasks. Lookups go through GetCollection, so a stale cache is
 * refreshed synchronously first. GetById falls back to asking the service for a single category
 * and adds that result to the cache.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using Dratavo.AddonService.DataModels.Client;
using Dratavo.Common.Extensions;
using Dratavo.Radium.Addons.ServiceClient;
using Dratavo.ServiceClients;

namespace Dratavo.Radium.Addons {
	[System.Reflection.Obfuscation(Exclude = true, ApplyToMembers = true)]
	public class CategoryDatabase : BaseAddonServiceDatabase<int, Category> {
		#region Singleton

		private static readonly CategoryDatabase _instance = new CategoryDatabase();
		public static CategoryDatabase Instance {
			get {
				return _instance;
			}
		}

		/// <summary>
		/// The private constructor leaves the static Instance as the only object. Its key selector
		/// names the same Id that ProcessRemoteItems keys on.
		/// </summary>
		private CategoryDatabase() : base(p => p.Id) { }

		#endregion

		#region Overrides

		/// <summary>
		/// Adds or replaces each category by Id and removes nothing, so categories absent from a
		/// later download stay cached. It always returns true, so every processed batch stamps the
		/// update time.
		/// </summary>
		public override bool ProcessRemoteItems(Category[] items) {
			foreach (Category category in items) {
				this._collection.AddOrUpdate(category.Id, category, (int i, Category category1) => category);
			}
			return true;
		}
		#endregion

		#region Methods
		public Category GetById(int id) {
			ConcurrentDictionary<int, Category> collection = this.GetCollection();
			if (collection != null && collection.TryGetValue(id, out Category category)) {
				return category;
			}
			//Another catch to handle categories that do not come down with the database.
			Category remoteCategory = AddonServiceClient.Instance.GetCategoryByID(id).Response;
			if (remoteCategory != null) {
				// TryAdd keeps any entry that another thread added first, but the fetched object
				// is returned either way.
				this._collection.TryAdd(remoteCategory.Id, remoteCategory);
				return remoteCategory;
			}
			return null;
		}

		public Category[] GetCategoriesForGameID(int gameID) {
			// Filters a snapshot of the values after the staleness check, and returns an empty
			// array when nothing matches.
			return this.GetCollection().Values.Where(c => c.GameId == gameID).ToArray();
		}

		#endregion

		#region Base Overrides

		/// <summary>
		/// Uses the newest DateModified among cached categories as the local timestamp. An empty
		/// cache reports MinValue, which is older than any service timestamp.
		/// </summary>
		public override DateTime GetLastUpdated() {
			if (this._collection == null || this._collection.Count <= 0) {
				return DateTime.MinValue.ToUniversalTime();
			}
			return this._collection.Values.OrderByDescending(g => g.DateModified).FirstOrDefault().DateModified;
		}

		public override ServiceResponse<DateTime> GetServiceTimestamp() {
			return AddonServiceClient.Instance.GetCategoryDatabaseTimestamp();
		}

		public override Category[] GetRemoteItems() {
			var result = AddonServiceClient.Instance.GetCategories();
			// Anything short of a successful, non-empty list throws instead of returning an empty
			// array.
			if (result != null && result.Success && result.Response != null && result.Response.Count > 0) {
				return result.Response.ToArray();
			}
			throw new Exception(string.Format("Failed to fetch category database with status code {0}", result.StatusCode));
		}

		public override string GetFriendlyName() {
			return "Categories";
		}
		#endregion
	}
}
