#region

using System;
using FenlaLia.Contract.Games.Instance;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

#endregion

namespace FenlaLia.Contract
{
	/// <summary>
	/// Represents a request belonging to a game instance
	/// </summary>
	public class BaseGameInstanceRequest<T>
		where T : class, IGameInstanceRequestId, new()
	{
		/// <summary>
		/// Create an instance from a json body
		/// </summary>
		public static T FromJson(object json, string guid = "")
		{
			// Takes a JObject or a JSON string; any other type fails the cast and is reported
			// through the catch below.
			try
			{
				T result;
				if (json is JObject jsonObject)
				{
					result = jsonObject.ToObject<T>();
				}
				else
				{
					result = JsonConvert.DeserializeObject<T>((string)json);
				}

				// A non-empty guid argument wins over any GameInstanceGuid in the body; an empty
				// one keeps the body's value.
				if (!string.IsNullOrEmpty(guid))
				{
					result.GameInstanceGuid = guid;
				}
				return result;
			}
			catch (Exception ex)
			{
				// The example is built from a fresh T carrying the requested guid, so the message
				// shows the caller's own instance id.
				var template = new T();
				template.GameInstanceGuid = guid;
				var example = JsonConvert.SerializeObject(template);
				throw new Exception("Invalid parameter (example: " + example + ")", ex);
			}
		}
	}
}
