/*
 * Carries an untyped server payload and a callback, which the add-server handler parses.
 */
using System;

namespace Dratavo.Plugin.API.Requests.Minecraft.Server;

internal class MinecraftAddServerRequest : ApiRequestBase
{
	public object Server { get; }

	internal MinecraftAddServerRequest(object server, Action<object> callback)
		: base(callback)
	{
		Server = server;
	}
}
