/*
 * Performs an HTTP call on behalf of a caller and returns the status code and body. Optional
 * headers arrive as a JSON string and are parsed into a dictionary. The method, URI, content,
 * content type and headers are then handed to IHttpRequestService, and the status code and content
 * are copied into an HttpResponseModel for the callback. Any failure during the request is
 * rethrown as a plain exception that carries the full exception message.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using FenlaLia.Contract;
using FenlaLia.Contract.IO;
using Dratavo.Common.Extensions;
using Dratavo.Plugin.API.Requests.Network;
using Dratavo.Plugin.Request;
using Dratavo.Server.Communication.Networking;
using Newtonsoft.Json;
using Dratavo.Plugin.App.Services;

namespace Dratavo.Plugin.API.Handlers.Networking
{
    internal class HttpRequestHandler : AsyncApiRequestHandlerBase<HttpRequest>
    {
        private readonly IHttpRequestService _httpRequestService;

        public HttpRequestHandler(
            IExclusiveRequestExecutor requestExecutor,
            IInitializationService initializationService,
            IHttpRequestService httpService) : base(requestExecutor, initializationService, true)
        {
            _httpRequestService = httpService;
        }
        
        protected override async Task HandleRequest(HttpRequest request, CancellationToken cancellationToken)
        {
            // Starts as an empty dictionary, so the service always receives a header collection
            // even when the request supplies none.
            var headers = new Dictionary<string, string>();
            if (request.Headers != null)
            {
                // Headers must hold a JSON object string whose values are all strings. A
                // non-string value fails the cast. Because this line sits outside the try block, a
                // parse error propagates unwrapped. The JSON text null would leave headers as
                // null.
                headers = JsonConvert.DeserializeObject<Dictionary<string,string>>((string)request.Headers);
            }

            try
            {
                // The body type is requested as object, and only StatusCode and Content are used
                // from the response.
                var response = await _httpRequestService.ExecuteRequestAsync<object>(request.Method, request.RequestUri, request.Content,
                                                                       request.ContentType, headers);
                
                request.Callback(new CallbackResult<HttpResponseModel>(new HttpResponseModel
                {
                    StatusCode = response.StatusCode,
                    Content = response.Content
                }));
            }
            catch (System.Exception ex)
            {
                // A new Exception is thrown with only the flattened message. The original
                // exception type, inner exception and stack trace are not carried along.
                throw new System.Exception(ex.GetFullExceptionMessage());
            }
        }
    }
}
