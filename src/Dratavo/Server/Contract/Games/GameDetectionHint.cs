/*
 * Holds one game detection hint, made of a hint type, a path, a key and an options value, each
 * read and written under the JSON key its attribute names. HintPath and HintKey stay null when
 * their keys are missing.
 */
using Newtonsoft.Json;
using Dratavo.Domain.Games;

namespace Dratavo.Server.Contract.Games
{
	public class GameDetectionHint
	{
		[JsonProperty("hintType", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
		public GameDetectionHintType HintType { get; set; }

		[JsonProperty("hintPath", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
		public string HintPath { get; set; }

		[JsonProperty("hintKey", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
		public string HintKey { get; set; }

		[JsonProperty("hintOptions", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
		public GameDetectionHintOption HintOptions { get; set; }
	}
}
