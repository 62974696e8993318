/*
 * Declares one asynchronous HTTP call that takes a method, URI, body text, content type and
 * headers, and returns a response typed by T.
 */
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

namespace Dratavo.Server.Communication.Networking
{
	public interface IHttpRequestService
	{
		Task<HttpResponse<T>> ExecuteRequestAsync<T>(HttpMethod method, string requestedUri, string content, string contentType, Dictionary<string, string> headers);
	}
}
