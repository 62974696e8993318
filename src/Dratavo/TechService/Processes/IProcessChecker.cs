using FenlaLia.Contract.IO;

namespace Dratavo.TechService.Processes {
	/// <summary>
	/// Contract for looking up running processes by id or by name.
	/// </summary>
	public interface IProcessChecker {
		bool ProcessExists(int processId);
		ProcessInfo GetProcessInfo(int processId);

		/// <summary>
		/// Returns all process ids found with that have the same name.
		/// </summary>
		/// <param name="name">The process name</param>
		/// <returns>All process Ids found to have the same name</returns>
		int[] GetProcessesByName(GetProcessesByNameArgs name);

		/// <summary>
		/// Same lookup by name as above, but each result also carries the process command line.
		/// </summary>
		ProcessCommandLineInfo[] GetProcessesWithCommandLineByName(GetProcessesCommandLineByNameArgs args);

		/// <summary>
		/// Nullable return, so callers must handle a process id that is not found.
		/// </summary>
		ProcessCommandLineInfo? GetProcessWithCommandLineById(int pid);
	}
}
