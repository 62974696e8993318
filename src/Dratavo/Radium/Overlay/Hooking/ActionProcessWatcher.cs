using System;
using System.Runtime.CompilerServices;
using Dratavo.Common;

namespace Dratavo.Radium.Overlay.Hooking
{
	/// <summary>
	/// Process watcher class that will wrap actions into the required <see cref="T:Dratavo.Radium.Overlay.Hooking.ProcessWatcher" /> class.
	/// </summary>
	public sealed class ActionProcessWatcher : ProcessWatcher
	{
		/// <summary>
		/// started and stopped are not checked for null, so a null one throws only when its event
		/// fires.
		/// </summary>
		private readonly Action<ProcessEventArgs> started;
		private readonly Action<ProcessEventArgs> stopped;
		/// <summary>
		/// This callback is optional and may be null; it is checked before it is called.
		/// </summary>
		private readonly Action<ProcessEx> unmatchedStarted;
		/// <summary>
		/// Initializes a new instance of the <see cref="T:Dratavo.Radium.Overlay.Hooking.ActionProcessWatcher" /> class.
		/// </summary>
		/// <param name="started">
		/// Action that's called when any process is started.
		/// </param>
		/// <param name="stopped">
		/// Action that's called when any process stops.
		/// </param>
		/// <param name="unmatchedStarted">
		/// Action that's called when a newly started process doesn't match the criteria specified when created.
		/// </param>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public ActionProcessWatcher(Action<ProcessEventArgs> started, Action<ProcessEventArgs> stopped, Action<ProcessEx> unmatchedStarted = null)
		{
			// Only the callbacks are stored here; the match criteria belong to the ProcessWatcher
			// base.
			this.started = started;
			this.stopped = stopped;
			this.unmatchedStarted = unmatchedStarted;
		}
		/// <summary>
		/// Called when a matching process is started.
		/// </summary>
		/// <param name="process">
		/// <see cref="T:Dratavo.Radium.Overlay.Hooking.ProcessEventArgs" /> containing information about the process.
		/// </param>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public override void ProcessStarted(ProcessEventArgs process)
		{
			this.started(process);
		}
		/// <summary>
		/// Called when a matching process stops.
		/// </summary>
		/// <param name="process">
		/// <see cref="T:Dratavo.Radium.Overlay.Hooking.ProcessEventArgs" /> containing information about the process.
		/// </param>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public override void ProcessStopped(ProcessEventArgs process)
		{
			this.stopped(process);
		}
		/// <summary>
		/// Called when an unmatched process is detected starting if
		/// <see cref="F:Dratavo.Radium.Overlay.Hooking.ProcessWatcher.WatchUnmatchedStarted" /> is set to <see langword="true" />.
		/// </summary>
		/// <param name="process">
		/// Process that does not match the specified criteria.
		/// </param>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public override void UnmatchedProcessStarted(ProcessEx process)
		{
			// Without a callback, unmatched processes are silently ignored.
			if (this.unmatchedStarted != null)
			{
				this.unmatchedStarted(process);
			}
		}
	}
}
