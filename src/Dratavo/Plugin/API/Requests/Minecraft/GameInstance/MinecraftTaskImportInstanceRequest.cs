/*
 * Holds untyped import arguments, which its handler converts into the source zip path and the
 * delete flag.
 */
using System;

namespace Dratavo.Plugin.API.Requests.Minecraft.GameInstance
{
	internal class MinecraftTaskImportInstanceRequest : ApiRequestBase
	{
		internal MinecraftTaskImportInstanceRequest(object args, Action<object> callback) : base(callback)
		{
			Args = args;
		}

		public object Args { get; }
	}
}
