/*
 * Sends single GET or POST requests to absolute URIs through one HttpClient that the service owns,
 * and deserializes every response body from JSON into the requested type. ExecuteRequestAsync
 * picks the sender by method, and each sender builds an HttpRequestMessage and copies the given
 * headers onto it. The status code is kept beside the parsed body in HttpResponse, and the body is
 * parsed whatever the status.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Dratavo.Server.Communication.Networking
{
    public class HttpRequestsService : IHttpRequestService
    {
        private readonly HttpClient _httpClient;

        public HttpRequestsService()
        {
            _httpClient = new HttpClient();
        }

        public async Task<HttpResponse<T>> ExecuteRequestAsync<T>(HttpMethod method, string requestUri, string content, string contentType, Dictionary<string, string> headers)
        {
            HttpResponseMessage response;

            if (method.Equals(HttpMethod.Post))
            {
                response = await SendPostRequestAsync(requestUri, content, contentType, headers);
            }
            else if (method.Equals(HttpMethod.Get))
            {
                response = await SendGetRequestAsync(requestUri, headers);
            }
            else
            {
                // Any method other than POST or GET, such as PUT, throws before a request is sent.
                throw new NotSupportedException($"HTTP method {method} is not supported.");
            }

            var responseString = await response.Content.ReadAsStringAsync();

            // The body is parsed for every status code, so an error reply's JSON also ends up in
            // Content.
            return new HttpResponse<T>(response.StatusCode, JsonConvert.DeserializeObject<T>(responseString));
        }

        private Task<HttpResponseMessage> SendPostRequestAsync(string requestUri, string content, string contentType, Dictionary<string, string> headers)
        {
            // Null content is sent as an empty body with the given content type.
            var stringContent = new StringContent(content ?? string.Empty, Encoding.UTF8, contentType);
            var httpRequestMessage = new HttpRequestMessage();
            httpRequestMessage.RequestUri = new Uri(requestUri);
            httpRequestMessage.Content = stringContent;
            httpRequestMessage.Method = HttpMethod.Post;
            AddHeaders(httpRequestMessage, headers);

            return _httpClient.SendAsync(httpRequestMessage);
        }

        private Task<HttpResponseMessage> SendGetRequestAsync(string requestUri, Dictionary<string, string> headers)
        {
            var httpRequestMessage = new HttpRequestMessage();
            httpRequestMessage.RequestUri = new Uri(requestUri);
            httpRequestMessage.Method = HttpMethod.Get;
            AddHeaders(httpRequestMessage, headers);

            return _httpClient.SendAsync(httpRequestMessage);
        }

        private void AddHeaders(HttpRequestMessage httpRequestMessage, Dictionary<string, string> headers)
        {
            // A null dictionary means there are no extra headers.
            if (headers == null) return;
            foreach (KeyValuePair<string, string> header in headers)
            {
                // Headers go on the request and not on the content, so the content type must come
                // through the contentType argument rather than this dictionary.
                httpRequestMessage.Headers.Add(header.Key, header.Value);
            }
        }
    }

    public class HttpResponse<T>
    {
        public int StatusCode { get; }

        public T Content { get; }

        public HttpResponse(HttpStatusCode statusCode, T content)
        {
            // Stored as an int, so HttpStatusCode.NotFound becomes 404.
            StatusCode = (int)statusCode;
            Content = content;
        }
    }
}
