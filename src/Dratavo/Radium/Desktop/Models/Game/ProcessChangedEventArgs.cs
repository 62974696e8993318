using Dratavo.Radium.Desktop.Framework;
using System;

namespace Dratavo.Radium.Desktop.Models.Game
{
	/// <summary>
	/// Main args when a process comes or goes.
	/// </summary>
	public class ProcessChangedEventArgs : EventArgs, IDesktopAdapterModel
	{
		#region OutboundProperties
		/// <summary>
		/// The process ID associated with this event.
		/// </summary>
		public int ProcessID { get; private set; }
		
		/// <summary>
		/// The process that this event was for.
		/// </summary>
		public string ProcessName { get; private set; }
		
		/// <summary>
		/// Whether or not it started.
		/// </summary>
		public bool Started { get; private set; }
		#endregion
		
		#region Constructors
		/// <summary>
		/// Main constructor.
		/// </summary>
		/// <param name="processID">The process id</param>
		/// <param name="processName">The process name</param>
		/// <param name="started">True if process started false if not.</param>
		public ProcessChangedEventArgs(int processID, string processName, bool started)
		{
			// These are stored as given, with no check: the name may be null or empty, and nothing
			// ties the ID to a live process once the event is raised.
			ProcessID = processID;
			ProcessName = processName;
			// True marks a process that started and false one that stopped; no other state is
			// carried.
			Started = started;
		}
		#endregion
	}
}
