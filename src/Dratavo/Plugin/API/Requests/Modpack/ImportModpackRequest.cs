/*
 * Carries untyped import arguments and a callback; the handler parses Args as ImportModpackArgs.
 */
using System;

namespace Dratavo.Plugin.API.Requests.Modpack;

internal class ImportModpackRequest : ApiRequestBase
{
	internal ImportModpackRequest(object args, Action<object> callback)
		: base(callback)
	{
		Args = args;
	}

	public object Args { get; }
}
