namespace Dratavo.Domain.Projects.Files
{
    /// <summary>
    /// Describes where a client HTTP request originates from.
    /// </summary>
    /// <remarks>HTTP referer header property isn't actually a misspelling, it's a recorded misspelling in the HTTP specification.</remarks>
    public interface IHttpRefererHeaderResolver
    {
        /// <summary>
        /// Returns the Referer header value for outgoing requests.
        /// </summary>
        string Resolve();
    }
}
