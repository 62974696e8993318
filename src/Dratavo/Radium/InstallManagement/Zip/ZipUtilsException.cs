/*
 * Exception for zip utility errors, with message-only and wrapping constructors.
 */
using Ionic.Zip;

using System;

namespace Dratavo.Radium.InstallManagement.Zip
{
	public class ZipUtilsException : Exception
	{
		public ZipUtilsException(string message) : base(message)
		{
		}

		public ZipUtilsException(string message, Exception innerException) : base(message, innerException)
		{
		}
	}
}
