/*
 * MediatR request describing one HTTP call: the HttpMethod, the request URI and body as strings, a
 * content type string and an untyped headers object, plus the result callback.
 */
using System;
using System.Net.Http;

namespace Dratavo.Plugin.API.Requests.Network
{
    internal class HttpRequest : 
        ApiRequestBase
    {
        internal HttpRequest(HttpMethod method, string requestUri, string content, string contentType, object headers, Action<object> callback)
            : base(callback)
        {
            RequestUri = requestUri;
            Content = content;
            ContentType = contentType;
            Method = method;
            Headers = headers;
        }

        public string RequestUri { get; }
        public string Content { get; }
        public string ContentType { get; }
        public HttpMethod Method { get; }
        public object Headers { get; }
    }
}
