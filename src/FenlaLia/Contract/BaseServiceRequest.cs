#region

using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

#endregion

namespace FenlaLia.Contract
{
	/// <summary>
	/// Represents a service request
	/// </summary>
	public class BaseServiceRequest<T>
		where T : class, new()
	{
		/// <summary>
		/// Create an instance from a json body
		/// </summary>
		public static T FromJson(object json)
		{
			// Same parse path as the game-instance variant, without guid injection; new() is
			// needed to build the error example.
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
