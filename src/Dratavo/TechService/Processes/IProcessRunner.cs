using Dratavo.Domain.IO;

namespace Dratavo.TechService.Processes {
	/// <summary>
	/// Contract for starting a process described by a command.
	/// </summary>
	public interface IProcessRunner {
		/// <summary>
		/// Runs a process
		/// </summary>
		/// <param name="runProcessCommand">Command containing the start process info</param>
		/// <returns><see cref="RunProcessResult"/> containing the process id</returns>
		RunProcessResult Run(RunProcessCommand runProcessCommand);
	}
}
