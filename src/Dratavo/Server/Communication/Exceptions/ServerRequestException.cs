/*
 * An exception type that only passes its message on to the base Exception.
 */
using System;

namespace Dratavo.Server.Communication.Exceptions
{
	public class ServerRequestException : Exception
	{
		public ServerRequestException(string message)
			: base(message)
		{ }
	}
}
