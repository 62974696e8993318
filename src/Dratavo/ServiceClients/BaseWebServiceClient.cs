/*
 * Sends JSON HTTP requests to a base URL and wraps each outcome in a ServiceResponse that holds
 * the status code and, for typed calls, the deserialized body. Derived clients call the Get, Post
 * and Delete helpers, which route to MakeRequest. MakeRequest joins the action to the base URL,
 * has GetWebRequest build an HttpWebRequest from the shared static Configuration and the
 * ServiceAuthentication headers, and sends it through SendRequest. Failures are logged through
 * ServicesConfiguration.LogWarning and returned as InternalServerError instead of being thrown.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Collections.Specialized;
using Newtonsoft.Json;
using Dratavo.Server.Communication;

namespace Dratavo.ServiceClients
{
    public abstract class BaseWebServiceClient
    {
        private readonly string _url;

        /// <summary>
        /// Static, so all client instances share it; GetWebRequest reads it on every call, so a
        /// change applies to every request built after it.
        /// </summary>
        public static ServicesConfiguration Configuration = new ServicesConfiguration();

        public string Url { get { return _url; } }

        public bool HasAuthToken
        {
            // Reading Token goes through the ServiceAuthentication getter, which calls
            // ServicesConfiguration.RefreshSession before returning the value.
            get { return !string.IsNullOrEmpty(ServiceAuthentication.Token); }
        }

        protected BaseWebServiceClient(string url)
        {
            // Rejecting a null or empty URL here lets GetUrl concatenate without any further
            // check.
            if (string.IsNullOrEmpty(url))
            {
                throw new ArgumentNullException("url", "Url must be supplied for service: " + GetType().Name);
            }

            _url = url;
        }

        private IDictionary<string, string> GetHeaders()
        {
            // With no token, no auth headers are sent at all, not even the user id header. Each
            // read of Token or UserId in this method triggers its own RefreshSession call.
            if (ServiceAuthentication.Token == null)
            {
                return null;
            }

            return new Dictionary<string, string> {
                {"Authorization", "OAuth " + ServiceAuthentication.Token},
                {"X-Twitch-Id", ServiceAuthentication.UserId}
            };
        }

        protected virtual HttpWebRequest GetWebRequest(string method, string uri)
        {
            var webRequest = (HttpWebRequest)WebRequest.Create(uri);
            webRequest.Method = method;
            webRequest.UserAgent = Configuration.UserAgent;
            webRequest.Accept = Configuration.ContentType;
            // The configured seconds are converted to the milliseconds HttpWebRequest expects, so
            // 30 becomes 30000.
            webRequest.Timeout = Configuration.TimeoutSeconds * 1000;
            webRequest.AutomaticDecompression = Configuration.Compression;
            // With write buffering off, ContentLength must be set before the body is written,
            // which SendRequest does.
            webRequest.AllowWriteStreamBuffering = false;

            if (Configuration.DisableProxyDetection)
            {
                // A null proxy makes the request connect directly and skips the default proxy
                // lookup.
                webRequest.Proxy = null;
            }

            var headers = GetHeaders();
            if (headers != null)
            {
                foreach (var kvp in headers)
                {
                    // The indexer replaces any existing header of the same name.
                    webRequest.Headers[kvp.Key] = kvp.Value;
                }
            }

            return webRequest;
        }

        private string GetUrl(string action)
        {
            return _url + "/" + action;
        }

        protected virtual ServiceResponse<TResponse> Post<TResponse>(string action)
        {
            return MakeRequest<TResponse>("POST", action);
        }

        protected virtual ServiceResponse<TResponse> Post<TResponse>(string action, object body)
        {
            return MakeRequest<TResponse>("POST", action, body);
        }

        protected virtual ServiceResponse Post(string action)
        {
            return MakeRequest("POST", action);
        }

        protected virtual ServiceResponse Post(string action, object body)
        {
            return MakeRequest("POST", action, body);
        }

        protected virtual ServiceResponse Delete(string action)
        {
            return MakeRequest("DELETE", action);
        }

        protected virtual ServiceResponse<TResponse> Delete<TResponse>(string action)
        {
            return MakeRequest<TResponse>("DELETE", action);
        }

        protected virtual ServiceResponse<TResponse> Get<TResponse>(string action)
        {
            return MakeRequest<TResponse>("GET", action);
        }

        protected virtual NameValueCollection GetCustomHeaders()
        {
            return null;
        }

        /// <summary>
        /// SendRequest uses this to turn request bodies into JSON; override it to change how bodies
        /// are serialized.
        /// </summary>
        protected virtual string SerializeObject(object body)
        {
            return JsonConvert.SerializeObject(body);
        }

        /// <summary>
        /// Reports only the status code and never reads the body. An HTTP error such as 404 comes
        /// back with that code, while a null response from SendRequest is reported as 500.
        /// </summary>
        protected ServiceResponse MakeRequest(string method, string action, object body = null)
        {
            var url = GetUrl(action);
            try
            {
                var webRequest = GetWebRequest(method, url);
                HttpWebResponse webResponse;
                using (new SimpleTimer(action, "Request"))
                {
                    webResponse = SendRequest(webRequest, body);
                }

                if (webResponse == null)
                    return new ServiceResponse(HttpStatusCode.InternalServerError);

                var statusCode = webResponse.StatusCode;
                // Closing the response releases the underlying connection.
                webResponse.Close();
                return new ServiceResponse(statusCode);
            }
            catch (Exception ex)
            {
                ServicesConfiguration.LogWarning(ex, "Service call failed to: " + method + " " + url);
                return new ServiceResponse(HttpStatusCode.InternalServerError);
            }
        }
        /// <summary>
        /// For a 2xx status, the body is read as text and deserialized into TResponse; any other
        /// status is returned without reading the body. A deserialization exception reaches the
        /// outer catch, where it is logged and reported as 500.
        /// </summary>
        protected ServiceResponse<TResponse> MakeRequest<TResponse>(string method, string action, object body = null)
        {
            var url = GetUrl(action);
            try
            {
                var webRequest = GetWebRequest(method, url);
                string responseJson = null;
                HttpWebResponse webResponse;
                SimpleTimer timer = null;
                try
                {
                    // Separate timers measure sending and deserialization; the finally block
                    // disposes each timer even when its step throws.
                    timer = new SimpleTimer(action, "Request");
                    webResponse = SendRequest(webRequest, body);
                }
                finally
                {
                    if (timer != null)
                        timer.Dispose();
                    timer = null;
                }

                if (webResponse != null)
                {
                    try
                    {
                        // HttpStatusCode.Ambiguous is 300, so the accepted range is 200 to 299;
                        // for example, 302 returns early with no body.
                        if (webResponse.StatusCode < HttpStatusCode.OK
                            || webResponse.StatusCode >= HttpStatusCode.Ambiguous)
                        {
                            return new ServiceResponse<TResponse>(webResponse.StatusCode);
                        }

                        var responseStream = webResponse.GetResponseStream();
                        if (responseStream != null)
                        {
                            using (var sr = new StreamReader(responseStream))
                            {
                                responseJson = sr.ReadToEnd();
                            }
                        }

                        TResponse response;
                        timer = new SimpleTimer(action, "Deserialization");
                        try
                        {
                            response = JsonConvert.DeserializeObject<TResponse>(responseJson);
                        }
                        finally
                        {
                            if (timer != null)
                                timer.Dispose();
                            timer = null;
                        }

                        return new ServiceResponse<TResponse>(webResponse.StatusCode, response);
                    }
                    finally
                    {
                        // The response is closed on every path, including the early return and a
                        // failed deserialization.
                        webResponse.Close();
                    }
                }

                // A null response means SendRequest got no HTTP response at all.
                return new ServiceResponse<TResponse>(HttpStatusCode.InternalServerError);
            }
            catch (Exception ex)
            {
                ServicesConfiguration.LogWarning(ex, "Service call failed to: " + method + " " + url);
                return new ServiceResponse<TResponse>(HttpStatusCode.InternalServerError);
            }
        }

        /// <summary>
        /// Returns the response on success. On a WebException it returns the error's response, or
        /// null when there is none, such as after a timeout. Any other exception is logged and
        /// gives null.
        /// </summary>
        protected HttpWebResponse SendRequest(HttpWebRequest request, object body = null)
        {
            try
            {
                // The JSON content type is set even when there is no body.
                request.ContentType = "application/json";

                if (body == null)
                {
                    request.ContentLength = 0;
                }
                else
                {
                    var data = SerializeObject(body);
                    var encoding = new UTF8Encoding();

                    var encoded = encoding.GetBytes(data);
                    // ContentLength counts encoded bytes, not characters; "é" is one character but
                    // two UTF-8 bytes.
                    request.ContentLength = encoded.Length;

                    using (var outputStream = request.GetRequestStream())
                    {
                        outputStream.Write(encoded, 0, encoded.Length);
                    }
                }

                // GetResponse throws a WebException for 4xx and 5xx statuses; the handler below
                // recovers that response so the caller can still see the status code.
                return (HttpWebResponse)request.GetResponse();
            }
            catch (WebException ex)
            {
                return ex.Response as HttpWebResponse;
            }
            catch (Exception ex)
            {
                ServicesConfiguration.LogWarning(ex, "Service call failed to");
                return null;
            }
        }
    }
}
