/*
 * Holds one boolean switch that turns the mods cache on or off.
 */
using Newtonsoft.Json;

namespace FenlaLia.Contract.Settings.Global
{
    public class CacheSettings
	{
		public bool EnableModsCache { get; set; }
	}
}
