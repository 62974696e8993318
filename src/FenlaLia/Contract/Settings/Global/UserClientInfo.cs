/*
 * Holds a token and parses it from a JObject or a JSON string. On failure, the thrown message
 * embeds the serialized empty object, {"Token":null}, as an example, with the parse error as the
 * inner exception.
 */
using Newtonsoft.Json;
using System;

namespace FenlaLia.Contract.Settings.Global
{
	public class UserClientInfo
	{
		public string Token { get; set; }

		public static UserClientInfo FromJson(object json)
		{
			try
			{
				UserClientInfo userClientInfo;
				if (json is Newtonsoft.Json.Linq.JObject jsonObject)
				{
					userClientInfo = jsonObject.ToObject<UserClientInfo>();
				}
				else
				{
					userClientInfo = JsonConvert.DeserializeObject<UserClientInfo>((string)json);
				}
				return userClientInfo;
			}
			catch (Exception ex)
			{
				string example = JsonConvert.SerializeObject(new UserClientInfo());
				throw new Exception("Invalid parameter (example: " + example + ")", ex);
			}
		}
	}
}
