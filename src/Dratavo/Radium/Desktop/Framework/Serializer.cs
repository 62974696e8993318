/*
 * Serializes objects to JSON with one shared JSON.NET setup. Property names are camel-cased,
 * except on types matched against Contract<>, and an IPAddress converter is applied.
 */
using System.Reflection;
using Dratavo.Logging;
using Dratavo.Radium.Desktop.Utility;
using Dratavo.SocketMessages;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Dratavo.Radium.Desktop.Framework
{
	public static class Serializer
	{
		private class DratavoJsonContractResolver : CamelCasePropertyNamesContractResolver
		{
			protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
			{
				JsonProperty jsonProperty = base.CreateProperty(member, memberSerialization);
				// For types matched against Contract<>, the camel-case rename is undone, so a
				// member Id serializes as "Id" rather than "id".
				if (member.DeclaringType.IsAssignableToGenericType(typeof(Contract<>)))
				{
					jsonProperty.PropertyName = member.Name;
				}
				return jsonProperty;
			}
		}

		private static readonly JsonConverter[] Converters;

		private static readonly JsonSerializerSettings Settings;

		public static string SerializeObject(object data)
		{
			return JsonConvert.SerializeObject(data, Settings);
		}

		static Serializer()
		{
			// The converters and settings are built once in the static constructor and reused by
			// every SerializeObject call.
			Converters = new JsonConverter[1]
			{
				new IPAddressConverter()
			};
			Settings = new JsonSerializerSettings
			{
				Converters = Converters,
				ContractResolver = new DratavoJsonContractResolver()
			};
		}
	}
}
