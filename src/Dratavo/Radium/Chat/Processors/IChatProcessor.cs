using Dratavo.Radium.Chat;
using Dratavo.CloudServices.Models;

namespace Dratavo.Radium.Chat.Processors {
    /// <summary>
    /// Represents a chat input processor.
    /// </summary>
    public interface IChatProcessor {
        /// <summary>
        /// Processes the specified message, and returns a result indicating whether or not further processing should
        /// take place.
        /// </summary>
        /// <param name="message">
        /// The message to be processed.
        /// </param>
        /// <returns>
        /// A result indicating whether or not further processing should take place.
        /// </returns>
        IChatProcessorResult Process(string message);
    }
}
