/*
 * Exception for a failed install task that also carries the task's result. The string constructor
 * wraps the description in a plain Exception as the inner exception. The parameterless constructor
 * leaves Result null.
 */
using System;

namespace Dratavo.Radium.InstallManagement
{
	public class InstallTaskFailedException : Exception
	{
		public InstallTaskFailedException()
			: base()
		{
		}

		public InstallTaskFailedException(string innerExceptionDescription, object result, string message = null)
			: this(new Exception(innerExceptionDescription), result, message)
		{
		}

		public InstallTaskFailedException(Exception innerException, object result, string message = null)
			: base(message, innerException)
		{
			Result = result;
		}

		public object Result { get; private set; }
	}
}
