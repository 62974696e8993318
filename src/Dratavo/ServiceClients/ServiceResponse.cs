/*
 * Holds the HTTP status code returned by the service clients and, in the generic form, the
 * deserialized body; Success is true only for codes 200 to 299.
 */
using System.Net;

namespace Dratavo.ServiceClients
{
    /// <summary>
    /// Object of a web service
    /// </summary>
    /// <typeparam name="T">Object type</typeparam>
    public class ServiceResponse<T>
    {
        public HttpStatusCode StatusCode { get; set; }

        /// <summary>
        /// Left at default(T) when built from a status code alone, as happens for errors.
        /// </summary>
        public T Response { get; set; }

        public bool Success
        {
            // Ambiguous is 300, so 204 counts as success while 300 or 404 does not.
            get { return StatusCode >= HttpStatusCode.OK && StatusCode < HttpStatusCode.Ambiguous; }
        }

        public ServiceResponse(HttpStatusCode statusCode)
        {
            StatusCode = statusCode;
        }

        public ServiceResponse(HttpStatusCode statusCode, T response)
        {
            StatusCode = statusCode;
            Response = response;
        }
    }

    /// <summary>
    /// Response of a web service
    /// </summary>
    public class ServiceResponse
    {
        public HttpStatusCode StatusCode { get; set; }

        public bool Success
        {
            get { return StatusCode >= HttpStatusCode.OK && StatusCode < HttpStatusCode.Ambiguous; }
        }

        public ServiceResponse(HttpStatusCode statusCode)
        {
            StatusCode = statusCode;
        }
    }
}
