/*
 * Parses a file as one JSON object; any read or parse failure gives false with json left null.
 */
using System.IO;
using Newtonsoft.Json.Linq;

namespace Dratavo.Common.IO
{
	public class JsonFileParser : IJsonFileParser
	{
		public bool TryParse(string filePath, out JObject json)
		{
			json = null;
			try
			{
				json = JObject.Parse(File.ReadAllText(filePath));
				return true;
			}
			catch
			{
				return false;
			}
		}
	}
}
