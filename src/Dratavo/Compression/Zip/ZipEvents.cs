using System;

namespace Dratavo.Compression.Zip
{
	/// <summary>
	/// Base argument object for all zip-related events.
	/// </summary>
	public class ZipEventArgs : EventArgs
	{
		/// <summary>
		/// Gets or sets a value indicating whether the operation should be cancelled.
		/// </summary>
		public bool CancelOperation
		{
			// Handlers set this to true to stop the running operation.
			get; set;
		}
	}

	public class ZipFileProcessStartedEventArgs : ZipEventArgs
	{
		public string FileName
		{
			get; private set;
		}

		public ZipFileProcessStartedEventArgs(string fileName)
		{
			FileName = fileName;
		}
	}

	public class ZipFileCompletedEventArgs : ZipEventArgs
	{
		public string FileName
		{
			get; private set;
		}

		public ZipFileCompletedEventArgs(string fileName)
		{
			FileName = fileName;
		}
	}

	public class ZipProgressEventArgs : ZipEventArgs
	{
		/// <summary>
		/// Carries the percent-complete value reported by the zip library.
		/// </summary>
		public float Progress
		{
			get; private set;
		}

		public ZipProgressEventArgs(float progress)
		{
			Progress = progress;
		}
	}

	/// <summary>
	/// Reported when a single file fails. Cancelling stops the rest of the operation.
	/// </summary>
	public class ZipErrorEventArgs : ZipEventArgs
	{
		public string Name
		{
			get; private set;
		}

		public Exception Exception
		{
			get; private set;
		}

		public ZipErrorEventArgs(string name, Exception exception)
		{
			Name = name;
			Exception = exception;
		}
	}
}
