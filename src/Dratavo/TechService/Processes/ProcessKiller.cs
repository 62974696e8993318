namespace Dratavo.TechService.Processes;

using System.Diagnostics;

public class ProcessKiller : IProcessKiller
{
    /// <summary>
    /// Kills a process using the given id.
    /// </summary>
    /// <param name="processId">The id of the process to kill.</param>
    /// <returns>true if the process was killed, false if an exception occured or if the process wasn't found.</returns>
    public bool Kill(int processId)
    {
        // Any failure, including a missing process or a denied kill, returns false.
        try
        {
            var process = Process.GetProcessById(processId);
            process.Kill();

            return true;
        }
        catch
        {
            return false;
        }
    }
}
