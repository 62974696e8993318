/*
 * Carries the untyped payload for custom instance creation, which its handler deserializes, along
 * with the reply callback.
 */
using System;

namespace Dratavo.Plugin.API.Requests.Minecraft.GameInstance
{
	internal class MinecraftTaskCreateCustomInstanceRequest : ApiRequestBase
	{
		internal MinecraftTaskCreateCustomInstanceRequest(object dataObj, Action<object> callback) : base(callback)
		{
			DataObj = dataObj;
		}

		public object DataObj { get; }
	}
}
