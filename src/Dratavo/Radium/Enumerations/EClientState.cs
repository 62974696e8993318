namespace Dratavo.Radium.Enumerations
{
    /// <summary>
    /// EClientState represents the current run-state of the client.
    /// </summary>
    public enum EClientState
    {
        /// <summary>
        /// CurrentState is currently closing.
        /// </summary>
        Shutdown = 1,

        /// <summary>
        /// CurrentState is currently in a normal state.
        /// </summary>
        Normal,

        /// <summary>
        /// CurrentState is currently in a reduced state.
        /// </summary>
        Trayed
    }
}
