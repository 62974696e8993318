/*
 * Holds two boolean feature switches, both false by default.
 */
using Newtonsoft.Json;

namespace FenlaLia.Contract.Settings.Global
{
    public class PhasingSettings
    {
		public bool PerProfileJavaVersionOverride { get; set; }
		public bool MinecraftLocalMods { get; set; }
	}
}
