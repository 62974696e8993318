/*
 * Holds the outcome of a login attempt: an optional exception, a success flag, a status and an
 * optional message. GetFromException maps a failure to a status by checking the exception for
 * known types in a fixed order. Missing files or configuration errors come first and mean a
 * corrupted client, so an exception matching both groups yields ClientCorrupted. Connection-type
 * errors mean offline with a connection message. Anything else is offline.
 */
using System;
using System.IO;
using System.Configuration;
using System.ServiceModel;
using System.Net;

using Dratavo.Common;
using Dratavo.Common.Base;
using Dratavo.Common.Extensions;
using Dratavo.ServiceAuthentication.Models;

namespace Dratavo.Radium.Networking
{
	public class LoginResult
	{
		public LoginResult ()
		{
		}

		/// <summary>
		/// Marks the result as failed and offline, and leaves Message to be derived from the
		/// exception.
		/// </summary>
		public LoginResult (Exception ex)
		{
			Exception = ex;
			IsSuccessful = false;
			Status = AuthenticationStatus.Offline;
		}

		public LoginResult (Exception ex, bool isSuccessful, AuthenticationStatus status)
		{
			Exception = ex;
			IsSuccessful = isSuccessful;
			Status = status;
		}

		public LoginResult (Exception ex, bool isSuccessful, AuthenticationStatus status, string message)
		{
			Exception = ex;
			IsSuccessful = isSuccessful;
			Status = status;
			_Message = message;
		}

		public Exception Exception { get; set; }

		public bool IsSuccessful { get; set; }

		public AuthenticationStatus Status { get; set; }

		public string Message {
			// Falls back to exception text only when there is an exception and no message. For
			// example, an exception with message "Timeout" and no message yields "An error has
			// occured: Timeout".
			get {
				if (Exception != null && String.IsNullOrEmpty (_Message))
					return "An error has occured: " + Exception.Message;

				return _Message;
			}
		}

		readonly string _Message;

		public static LoginResult GetFromException (Exception ex)
		{
			if (ex.ContainsType (typeof(FileNotFoundException)) || ex.ContainsType (typeof(ConfigurationErrorsException))) {
				return new LoginResult (ex, false, AuthenticationStatus.ClientCorrupted);
			}

			// This message is kept even though an exception is set, because Message only falls
			// back when none was given.
			if (ex.ContainsType (typeof(ProtocolException)) || ex.ContainsType (typeof(NotSupportedException)) || ex.ContainsType (typeof(WebException)) || ex.ContainsType (typeof(EndpointNotFoundException))) {
				return new LoginResult (ex, false, AuthenticationStatus.Offline, "A problem occured while connecting: " + ex.Message);
			}

			return new LoginResult (ex, false, AuthenticationStatus.Offline);
		}
	}
}
