/*
 * Singleton registry of feature settings keyed by name. The constructor registers a single
 * "minecraft" entry, whose default category comes from CategoryDatabase by ID. Lookups match on
 * the default category's name.
 */
#region

using System.Collections.Generic;
using System.Linq;
using Dratavo.AddOns;
using Dratavo.Common.Base;
using Dratavo.Logging;
using Dratavo.Radium.Addons;
using Dratavo.Radium.Minecraft.Models;

#endregion //USINGS

namespace Dratavo.Radium.Minecraft
{
	public class MinecraftFeatureManager : BaseSingleton<MinecraftFeatureManager>
	{
		public Dictionary<string, MinecraftFeature> Features { get; set; }
		private static readonly LogCategory _log = new LogCategory("MinecraftFeatureManager");

		public MinecraftFeatureManager ()
		{
			this.Features = new Dictionary<string, MinecraftFeature>();
			this.Features.Add("minecraft", new MinecraftFeature()
			{
				SiteId = 7,
				DefaultCategory = CategoryDatabase.Instance.GetById(4487),
				EmptyNewsUrl = "http://minecraft.landezo.com/news",
				FeatureIconUrl = "http://gameassets.dratavo.com/images/landing/minecraft/logo.png"
			});
		}

		public MinecraftFeature GetFeatureByCategoryName(string name)
		{
			// FirstOrDefault on the dictionary yields a default pair when nothing matches, so the
			// result is then null.
			return Features.FirstOrDefault(cat => cat.Value.DefaultCategory.Name == name).Value;
		}
	}
}
