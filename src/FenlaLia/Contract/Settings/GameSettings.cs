/*
 * Defines per-game settings and a list wrapper that parses itself from a JObject or a JSON string.
 */
using FenlaLia.Contract;
using FenlaLia.Contract.Settings.Global;
using FenlaLia.Contract.Settings.Minecraft;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace FenlaLia.Contract.Settings
{
	public class GameSettings
	{
		public int GameID { get; set; }
		public bool ShouldAutoScanGameInstance { get; set; }
		/// <summary>
		/// Typed as object, so when Json.NET reads a nested JSON object into it, the value arrives
		/// as a JObject, and callers must convert it to a concrete type themselves.
		/// </summary>
		public object GameConfig { get; set; }
	}

	public class GamesSettings
	{
        public IEnumerable<GameSettings> Games { get; set; }
        public static GamesSettings FromJson(object json)
        {
            try
            {
                if (json is Newtonsoft.Json.Linq.JObject jsonObject)
                {
                    return jsonObject.ToObject<GamesSettings>();
                }
                else
                {
                    return JsonConvert.DeserializeObject<GamesSettings>((string)json);
                }
            }
            catch (System.Exception ex)
            {
                // The original parse error stays as the inner exception.
                throw new System.Exception("Unable to parse games settings", ex);
            }
        }
    }
}
