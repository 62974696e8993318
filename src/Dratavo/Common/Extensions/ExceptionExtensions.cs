using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;

namespace Dratavo.Common.Extensions
{
	public static class ExceptionExtensions
	{
		private const int ERROR_SHARING_VIOLATION = 32;
		private const int ERROR_LOCK_VIOLATION = 33;

		/// <summary>
		/// Determines whether the exception is an IO exception caused by a locked file.
		/// </summary>
		public static bool IsFileLocked( this Exception ex )
		{
			IOException ioEx = ex as IOException;
			if ( ioEx == null )
			{
				return false;
			}

			// The low 16 bits of the HRESULT hold the Win32 error code, e.g. 0x80070020 & 0xFFFF =
			// 32, a sharing violation.
			int errorCode = Marshal.GetHRForException( ioEx ) & ( ( 1 << 16 ) - 1 );
			return errorCode == ERROR_SHARING_VIOLATION || errorCode == ERROR_LOCK_VIOLATION || errorCode == 0;
		}

		/// <summary>
		/// Gets a string message containing the exception + all inner exceptions.
		/// </summary>
		public static string CompleteDetails( this Exception ex )
		{
			// The outermost exception comes first, and blocks are separated by a blank line. Null
			// input gives an empty string.
			String errorMessage = String.Empty;
			while ( ex != null )
			{
				if ( errorMessage != string.Empty )
				{
					errorMessage += Environment.NewLine;
				}
				errorMessage += "Type: " + ex.GetType().ToString()
							  + Environment.NewLine
							  + Environment.NewLine
							  + "Message: " + ex.Message
							  + Environment.NewLine
							  + Environment.NewLine
							  + "Stack Trace: " + ex.StackTrace
							  + Environment.NewLine;
				ex = ex.InnerException;
			}

			return errorMessage;
		}

		/// <summary>
		/// Traverses however many inner exceptions are present to get the first exception of a certain type.
		/// </summary>
		public static Exception GetFirstExceptionOfType<T>( this Exception ex ) where T : Exception
		{
			// The given exception is checked before its inner ones, so the outermost match wins.
			// Subclasses of T also match.
			while ( ex != null )
			{
				if ( ex is T )
				{
					return ex;
				}
				ex = ex.InnerException;
			}

			return null;
		}

		/// <summary>
		/// Gets a full list of all exception messages from inner exceptions.
		/// </summary>
		public static string GetFullExceptionMessage( this Exception ex )
		{
			if ( ex == null )
			{
				return String.Empty;
			}

			string fullMsg = String.Empty;
			// Messages are joined by " ->" and a line break, with none after the innermost.
			while ( ex != null )
			{
				fullMsg += ex.Message;
				if ( ex.InnerException != null ) fullMsg += " ->" + Environment.NewLine;
				ex = ex.InnerException;
			}

			return fullMsg;
		}
	}
}
