/*
 * Converts either a JObject or a JSON string into T. Any failure, including input that is neither,
 * is rethrown with a serialized default T as an example of the expected shape.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Dratavo.Common.IO
{
	public class JsonParser
	{
		public static T Parse<T>(object json) where T : class, new()
		{
			try
			{
				T result;
				if (json is JObject)
				{
					result = ((JObject) json).ToObject<T>();
				}
				else
				{
					result = JsonConvert.DeserializeObject<T>((string) json);
				}
				return result;
			}
			catch (Exception ex)
			{
				var example = JsonConvert.SerializeObject(new T());
				throw new Exception("Invalid parameter (example: " + example + ")", ex);
			}
		}
	}
}
