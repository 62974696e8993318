/*
 * Pairs a profile Guid, kept as a string, with an untyped properties payload that its handler
 * deserializes before updating.
 */
using System;

namespace Dratavo.Plugin.API.Requests.Minecraft.GameInstance
{
	internal class MinecraftUpdateInstancePropertiesRequest : ApiRequestBase
	{
		internal MinecraftUpdateInstancePropertiesRequest(string guid, object properties, Action<object> callback) : base(callback)
		{
			Guid = guid;
			Properties = properties;
		}

		public string Guid { get; }
		public object Properties { get; }
	}
}
