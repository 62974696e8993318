/*
 * Sends JSON requests to one configured service over two paths: a synchronous one built on
 * HttpWebRequest (Get, MakeRequest, SendRequest) and an asynchronous one on a reused HttpClient
 * (GetAsync, PostAsync, HandleResponseAsync). Get, GetAsync and PostAsync first ask the network
 * manager whether the machine is offline and throw if so. Every request carries the x-api-key
 * header and a Bearer Authorization header, is timed with SimpleTimer, and comes back as a
 * ServiceResponse whose body is deserialized only for 2xx statuses. The token comes from the
 * static ServiceAuthentication, and settings come from the static Configuration that every client
 * shares.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using System.Net.Http;
using System.Net.Http.Headers;
using Dratavo.Server.Communication.Exceptions;
using Dratavo.Server.Communication.Networking;
using Newtonsoft.Json;

namespace Dratavo.Server.Communication
{
    /// <summary>
    /// Holds the process-wide bearer credentials used by every client: Scheme is fixed and Token is
    /// the value sent after it.
    /// </summary>
    public static class ServiceAuthentication
    {
        private static string _token;

        public static string Scheme => "Bearer";

        public static string Token
        {
            get
            {
                // Each read first asks the configured provider for fresh authentication data.
                // RefreshSession writes back through the setter, so the value returned is the
                // provider's latest token, or the previous one when the provider returns null.
                ServicesConfiguration.RefreshSession();
                return _token;
            }
            set
            {
                _token = value;
            }
        }
    }

    public abstract class BaseWebServiceClient
    {
        /// <summary>
        /// Shared by all clients. CreateHttpClient and GetWebRequest read it when they build a
        /// client or a request, so a replaced configuration affects only clients and requests built
        /// afterwards.
        /// </summary>
        public static ServicesConfiguration Configuration = new ServicesConfiguration();

        /// <summary>
        /// Base address for both paths. Subclasses must set it before CreateHttpClient or any
        /// request.
        /// </summary>
        protected string _cfCoreUrl;

        /// <summary>
        /// Sent as the x-api-key header on both request paths.
        /// </summary>
        protected string _cfCoreApiKey;

        /// <summary>
        /// Optional: when it is null, CreateHttpClient adds no User-Agent header.
        /// </summary>
        protected string _userAgent;

        /// <summary>
        /// Built by CreateHttpClient and reused for every async call, so its default headers apply
        /// to all of them. CreateHttpClient must therefore run before GetAsync or PostAsync.
        /// </summary>
        protected HttpClient _httpClient;

        /// <summary>
        /// Consulted before each Get, GetAsync and PostAsync so that no request is attempted while
        /// the status is anything other than Connected.
        /// </summary>
        private readonly INetworkManager _networkManager;

        public BaseWebServiceClient(INetworkManager networkManager)
        {
            _networkManager = networkManager;
        }

        /// <summary>
        /// True only when the token, read after a refresh, is neither null nor empty.
        /// </summary>
        public bool HasAuthToken
        {
            get { return !string.IsNullOrEmpty(ServiceAuthentication.Token); }
        }

        /// <summary>
        /// Requires _cfCoreUrl to hold an absolute URI, because it becomes BaseAddress. Timeout,
        /// accepted content type and decompression are copied from Configuration at the moment of
        /// the call.
        /// </summary>
        protected void CreateHttpClient()
        {
            _httpClient = new HttpClient(new HttpClientHandler() { AutomaticDecompression = Configuration.Compression });
            _httpClient.BaseAddress = new Uri(_cfCoreUrl);
            _httpClient.DefaultRequestHeaders.Add("x-api-key", this._cfCoreApiKey);
            _httpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue(Configuration.ContentType));
            if( _userAgent != null ) 
            {
                _httpClient.DefaultRequestHeaders.Add("User-Agent", _userAgent);
            }
            _httpClient.Timeout = TimeSpan.FromSeconds(Configuration.TimeoutSeconds);
            // Sets the first Authorization header. The async methods set it again before each
            // request because the token can change between calls.
            SetAuthenticationHeader();
        }

        protected virtual HttpWebRequest GetWebRequest(string method, string uri)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(uri);
            request.Method = method;
            request.UserAgent = this._userAgent;
            request.Accept = Configuration.ContentType;
            // Configuration holds seconds while HttpWebRequest.Timeout takes milliseconds, so 30
            // becomes 30000.
            request.Timeout = Configuration.TimeoutSeconds * 1000;
            request.AutomaticDecompression = Configuration.Compression;
            // With buffering off, the body length has to be known before writing, which is why
            // SendRequest always sets ContentLength.
            request.AllowWriteStreamBuffering = false;
            request.Headers.Add("x-api-key", this._cfCoreApiKey);
            if (Configuration.DisableProxyDetection)
            {
                // A null proxy makes the request connect directly and skips proxy lookup.
                request.Proxy = null;
            }
            // This is null when there is no token, and then no Authorization header is added.
            var headers = this.GetAuthenticationHeaders();
            if (headers != null)
            {
                foreach (var pair in headers)
                {
                    request.Headers[pair.Key] = pair.Value;
                }
                return request;
            }
            return request;
        }

        /// <summary>
        /// Joins the base and the action with one slash, so a base of X and an action of items
        /// gives X/items.
        /// </summary>
        private string GetUrl(string action)
        {
            return this._cfCoreUrl + "/" + action;
        }

        /// <summary>
        /// When offline this throws OfflineNetworkException instead of returning a status. All
        /// other failures come back as a ServiceResponse from MakeRequest.
        /// </summary>
        protected virtual ServiceResponse<TResponse> Get<TResponse>(string action)
        {
            if (_networkManager.IsOffline)
            {
                throw new OfflineNetworkException($"Unable to proceed with Get request. there is no internet connection");
            }
            return MakeRequest<TResponse>("GET", action);
        }

        /// <summary>
        /// A null body is sent as an empty string instead of being passed to the serializer.
        /// </summary>
        protected StringContent CreateStringContent(object body = null)
        {
            string jsonBody = body != null ? JsonConvert.SerializeObject(body) : null;

            return new StringContent(jsonBody ?? string.Empty, Encoding.UTF8, "application/json");
        }
        
        protected async Task<ServiceResponse<TResponse>> GetAsync<TResponse>(string action)
        {
            // The offline check sits outside the try, so the exception surfaces through the
            // returned task rather than becoming a 500 response.
            if (_networkManager.IsOffline)
            {
                throw new OfflineNetworkException($"Unable to proceed with GetAsync request. there is no internet connection");
            }
            try
            {
                // Updates the client's default Authorization header, which every later request on
                // this client also carries.
                SetAuthenticationHeader();
                HttpResponseMessage response;
                using (new SimpleTimer(action, "Request"))
                {
                    // The action is relative and is resolved against the BaseAddress set in
                    // CreateHttpClient, while the synchronous path joins strings in GetUrl.
                    response = await this._httpClient.GetAsync(action);
                }
                return await HandleResponseAsync<TResponse>(action, response);
            }
            catch (Exception e)
            {
                // Any failure here, including a timeout or a JSON error during deserialization, is
                // logged and reported as 500 with no body.
                ServicesConfiguration.LogWarning(e, "Service call failed to: " + action);
                return new ServiceResponse<TResponse>(HttpStatusCode.InternalServerError);
            }
        }

        /// <summary>
        /// Unlike GetAsync there is no try here, so network and deserialization exceptions reach
        /// the caller.
        /// </summary>
        protected async Task<ServiceResponse<TResponse>> PostAsync<TResponse>(string action, object body)
        {
            if (_networkManager.IsOffline)
            {
                throw new OfflineNetworkException($"Unable to proceed with PostAsync request. there is no internet connection");
            }
            SetAuthenticationHeader();
            HttpResponseMessage response;
            using (new SimpleTimer(action, "Request"))
            {
                response = await this._httpClient.PostAsync(action, this.CreateStringContent(body));
            }
            return await HandleResponseAsync<TResponse>(action, response);
        }

        /// <summary>
        /// Used only by the synchronous path, so an override changes what SendRequest writes. The
        /// async path always serializes through CreateStringContent.
        /// </summary>
        protected virtual string SerializeObject(object body)
        {
            return JsonConvert.SerializeObject(body);
        }

        /// <summary>
        /// Mapping of outcomes: a 2xx response has its body read and deserialized into TResponse,
        /// and any other status, such as 404, is returned with a default Response. A missing
        /// response or any exception becomes 500.
        /// </summary>
        protected ServiceResponse<TResponse> MakeRequest<TResponse>(string method, string action, object body = null)
        {
            string uri = this.GetUrl(action);
            try
            {
                HttpWebRequest request = this.GetWebRequest(method, uri);
                string reply = null;

                HttpWebResponse response;
                using (new SimpleTimer(action, "Request"))
                {
                    // SendRequest also returns responses for error statuses, and returns null only
                    // when no HTTP response was received.
                    response = SendRequest(request, body);
                }

                if (response != null)
                {
                    try
                    {
                        if ((int) response.StatusCode >= 200 && (int) response.StatusCode < 300)
                        {
                            Stream objStream = response.GetResponseStream();
                            if (objStream != null)
                            {
                                using (StreamReader objReader = new StreamReader(objStream))
                                {
                                    reply = objReader.ReadToEnd();
                                }
                            }

                            TResponse bodyObj;
                            using (new SimpleTimer(action, "Deserialization"))
                            {
                                bodyObj = JsonConvert.DeserializeObject<TResponse>(reply);
                            }
                            return new ServiceResponse<TResponse>(response.StatusCode, bodyObj);
                        }

                        return new ServiceResponse<TResponse>(response.StatusCode);
                    }
                    finally
                    {
                        // Closing in finally frees the connection even when reading or
                        // deserializing throws.
                        response.Close();
                    }
                }

                // Reached when SendRequest got no response, for example after a DNS failure or a
                // timeout.
                return new ServiceResponse<TResponse>(HttpStatusCode.InternalServerError);
            }
            catch (Exception e)
            {
                ServicesConfiguration.LogWarning(e, "Service call failed to: " + method + " " + uri);
                return new ServiceResponse<TResponse>(HttpStatusCode.InternalServerError);
            }
        }

        protected HttpWebResponse SendRequest(HttpWebRequest request, object body = null)
        {
            try
            {
                request.ContentType = "application/json";
                if (body == null)
                {
                    // GetWebRequest turns off write buffering, so the length must be declared up
                    // front. Zero sends an empty body without opening the request stream.
                    request.ContentLength = 0;
                }
                else
                {
                    // Goes through the virtual SerializeObject so that subclasses control the body
                    // format.
                    var bodyToSend = this.SerializeObject(body);
                    byte[] requestBytes = Encoding.UTF8.GetBytes(bodyToSend);
                    // The length counts UTF-8 bytes, not characters: a body containing one
                    // two-byte character is one longer than its string length.
                    request.ContentLength = requestBytes.Length;

                    using (Stream stream = request.GetRequestStream())
                    {
                        stream.Write(requestBytes, 0, requestBytes.Length);
                    }
                }

                return (HttpWebResponse)request.GetResponse();
            }
            catch (WebException e)
            {
                // GetResponse throws for non-2xx statuses, and the response inside the exception
                // still carries the status code for MakeRequest. It is null when no reply arrived.
                return e.Response as HttpWebResponse;
            }
            catch (Exception e)
            {
                // Other failures are logged and reported as null, which MakeRequest turns into
                // 500.
                ServicesConfiguration.LogWarning(e, "Service call failed to");
                return null;
            }
        }

        /// <summary>
        /// Returns null when there is no token, which GetWebRequest treats as no header to add.
        /// </summary>
        private System.Collections.Generic.IDictionary<string, string> GetAuthenticationHeaders()
        {
            if (ServiceAuthentication.Token == null)
            {
                return null;
            }

            return new System.Collections.Generic.Dictionary<string, string>
            {
                { "Authorization", ServiceAuthentication.Scheme + " " + ServiceAuthentication.Token }
            };
        }

        /// <summary>
        /// Reply handling shared by GetAsync and PostAsync: a null response gives 500, a non-2xx
        /// status is logged and returned without a body, and a 2xx body is deserialized into
        /// TResponse.
        /// </summary>
        private async Task<ServiceResponse<TResponse>> HandleResponseAsync<TResponse>(string action, HttpResponseMessage response)
        {
            if (response == null)
            {
                ServicesConfiguration.LogWarning(null, $"Get {action} failed. Response is null");
                return new ServiceResponse<TResponse>(HttpStatusCode.InternalServerError);
            }
        
            // For example 404 is at least 300, so it lands here and is returned as 404 with a
            // default Response.
            if ((int)response.StatusCode < 200 || (int)response.StatusCode >= 300)
            {
                ServicesConfiguration.LogWarning(null, $"Get {action} failed. Status Code is {response.StatusCode}");
                return new ServiceResponse<TResponse>(response.StatusCode);
            }

            var contentString = await response.Content?.ReadAsStringAsync();
        
            // With no content string, the success status is returned with a default Response.
            if (contentString == null)
            {
                return new ServiceResponse<TResponse>(response.StatusCode);
            }
            TResponse value;
            using (new SimpleTimer(action, "Deserialization"))
            {
                value = JsonConvert.DeserializeObject<TResponse>(contentString);
            }

            return new ServiceResponse<TResponse>(response.StatusCode, value);
        }

        /// <summary>
        /// Assigning null removes any Authorization header left from an earlier token, so the
        /// client stops sending it once the token is gone.
        /// </summary>
        private void SetAuthenticationHeader()
        {
            _httpClient.DefaultRequestHeaders.Authorization = ServiceAuthentication.Token != null ? new AuthenticationHeaderValue(ServiceAuthentication.Scheme, ServiceAuthentication.Token) : null;
        }
    }
    
    /// <summary>
    /// Starts a stopwatch when constructed and stops it on Dispose, so a using block measures the
    /// time spent inside it.
    /// </summary>
    internal class SimpleTimer : IDisposable
    {
        private readonly System.Diagnostics.Stopwatch _sw;
        private readonly string _description;

        public SimpleTimer(string category, string description)
        {
            this._description = description;
            this._sw = new System.Diagnostics.Stopwatch();
            this._sw.Start();
        }

        public void Dispose()
        {
            this._sw.Stop();
        }
    }
}
