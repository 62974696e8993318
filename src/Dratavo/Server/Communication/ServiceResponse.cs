/*
 * Pairs an HTTP status code with an optionally deserialized body. Both request paths build it and
 * pass a body only for successful replies.
 */
using System.Net;

namespace Dratavo.Server.Communication
{
    public class ServiceResponse<T>
    {
        /// <summary>
        /// Gets or sets HttpStatusCode
        /// </summary>
        public HttpStatusCode StatusCode { get; set; }

        /// <summary>
        /// Gets or sets Response
        /// </summary>
        public T Response { get; set; }

        /// <summary>
        /// True for 200 through 299, so 204 counts as success while 304 does not.
        /// </summary>
        public bool Success
        {
            get { return this.StatusCode >= (HttpStatusCode) 200 && this.StatusCode < (HttpStatusCode) 300; }
        }

        public ServiceResponse(HttpStatusCode statusCode)
        {
            this.StatusCode = statusCode;
        }

        public ServiceResponse(HttpStatusCode statusCode, T response)
        {
            this.StatusCode = statusCode;
            this.Response = response;
        }
    }
}
