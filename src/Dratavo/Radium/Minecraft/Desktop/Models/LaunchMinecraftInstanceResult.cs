/*
 * Holds the outcome of launching an instance as a result type, an optional reason text and an
 * optional exception, all fixed once the constructor has run.
 */
using System;

namespace Dratavo.Radium.Minecraft.Desktop.Models
{
	/// <summary>
	/// A wrapper around the launch result of the instance.
	/// </summary>
	public class LaunchMinecraftInstanceResult
	{
		#region Properties

		public LaunchMinecraftInstanceResultType Result { get; private set; }

		public string Reason { get; private set; }

		public Exception Exception { get; private set; }

		#endregion Properties

		#region Constructors

		/// <summary>
		/// Only the result type is required; a caller that omits the others gets an empty reason
		/// string and a null exception.
		/// </summary>
		public LaunchMinecraftInstanceResult(LaunchMinecraftInstanceResultType result, string reason = "", Exception exception = null)
		{
			this.Result = result;
			this.Reason = reason;
			this.Exception = exception;
		}

		#endregion Constructors
	}
}
