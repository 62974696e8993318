namespace Dratavo.TechService.Processes {
	/// <summary>
	/// Contract for stopping a local process by its id.
	/// </summary>
	public interface IProcessKiller {
		/// <summary>
		/// Stops the running process with the specified id.
		/// </summary>
		/// <param name="processId">Id of the process to kill.</param>
		/// <returns>True if the kill was successful, false otherwise.</returns>
		/// <exception cref="Dratavo.Domain.Exceptions.LocalProcessNotFoundException"></exception>
		bool Kill(int processId);
	}
}
