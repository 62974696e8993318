namespace Dratavo.Radium.Chat {
    /// <summary>
    /// Represents the result of running a chat processor against a message.
    /// </summary>
    public interface IChatProcessorResult {
        /// <summary>
        /// Gets a value indicating whether or not this processor result should stop any further processing of the
        /// message.
        /// </summary>
        bool StopsFrutherProcessing { get; }
    }
}
