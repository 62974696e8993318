/*
 * Declares exception types that carry no data of their own and an Electron crash exception that
 * records the crashing process type. It also declares a holder pairing such an exception with a
 * file's bytes and name. A singleton collects incompatibility messages in a concurrent queue and
 * hands them out in one batch.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using Dratavo.Common;
using Dratavo.Common.Base;
using Dratavo.Common.Extensions;
using Dratavo.Common.Threading;
using Dratavo.Hashing;
using Dratavo.Logging;
using Dratavo.Radium.Base;
using Dratavo.Radium.InstallManagement;
using Dratavo.Radium.ShellIntegration;
using Dratavo.Radium.UI;
using Dratavo.Radium.ViewModel;

namespace Dratavo.Radium.BugReporting
{
	/// <summary>
	/// Has no members beyond Exception, so only its type distinguishes this case.
	/// </summary>
	public class CorruptInstallException : Exception
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		public CorruptInstallException()
		{
		}
	}

	public class AppUpdateFailedException : Exception
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		public AppUpdateFailedException()
		{
		}
	}

	public class TaskBarBugReportSubmission : Exception
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		public TaskBarBugReportSubmission()
		{
		}
	}

	public class ElectronCrashException : Exception
	{
		public string ElectronProcessType
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get;
			[MethodImpl(MethodImplOptions.NoInlining)]
			set;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public ElectronCrashException(string electronProcessType)
		{
			this.ElectronProcessType = electronProcessType;
		}
	}

	/// <summary>
	/// File holds raw bytes rather than a path, and the name is kept separately in FileName.
	/// </summary>
	public class ElectronCrashInfo
	{
		public ElectronCrashException Exception
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get;
			[MethodImpl(MethodImplOptions.NoInlining)]
			set;
		}

		public byte[] File
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get;
			[MethodImpl(MethodImplOptions.NoInlining)]
			set;
		}

		public string FileName
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get;
			[MethodImpl(MethodImplOptions.NoInlining)]
			set;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public ElectronCrashInfo()
		{
		}
	}

	[MirroredSingleton]
	public class IncompatibilityMessageManager : BaseSingleton<IncompatibilityMessageManager>
	{
		public ConcurrentQueue<string> Messages
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get;
			[MethodImpl(MethodImplOptions.NoInlining)]
			set;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		[MirroredMethod]
		public void AddMessage(string msg)
		{
			try
			{
				// If enqueueing fails, the error is logged and the message is dropped rather than
				// thrown to the caller.
				this.Messages.Enqueue(msg);
			}
			catch (Exception exception)
			{
				Logger.Error(exception, null, null);
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		[MirroredMethod]
		public List<string> GetMessages()
		{
			List<string> list = new List<string>();
			// Drains the queue, so each returned message is removed and a second call sees only
			// messages added since; messages enqueued while draining may land in this batch.
			while (this.Messages.Count != 0)
			{
				string text;
				// TryDequeue can fail if another caller took the item; the loop then checks Count
				// again.
				if (this.Messages.TryDequeue(out text))
				{
					list.Add(text);
				}
			}
			return list;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public IncompatibilityMessageManager()
		{
			// Created here so AddMessage and GetMessages can use the queue at once; the public
			// setter can still replace it.
			this.Messages = new ConcurrentQueue<string>();
		}
	}
}
