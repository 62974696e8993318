/*
 * Downloads a URI to a path with an optional context, headers and progress. Retries default to 2
 * and retryBackoff defaults to null, leaving the delay to the implementation.
 */
using System.Net;
using System.Threading.Tasks;
using Dratavo.Domain.Operation;

namespace Dratavo.Domain.IO
{
    public interface IFileDownloadService
    {
        Task DownloadAsync(
            System.Uri source,
            string destinationPath,
            IOperationContext operationContext = default,
            WebHeaderCollection customHeaders = default,
            int progressInterval = 1,
            int retries = 2,
            System.TimeSpan? retryBackoff = default);
    }
}
