namespace Dratavo.Radium.Utilities
{
    /// <summary>
    /// Handler interface for processing the Startup Command.
    /// </summary>
    public interface IStartupCommandHandler
    {
        /// <summary>
        /// Can the handler process the given Command?
        /// </summary>
        bool CanProcessCommand(string commandText);

        /// <summary>
        /// Handle the Startup Commmand come in as command line arguments.
        /// Return 'true' if the command was successfully processed, otherwise return 'false'.
        /// </summary>
        /// <remarks>Cancel the rest of the app startup when a command is processed.</remarks>
        bool ProcessCommand(string commandText);
    }
}
