/*
 * Uploads a file with progress and optional headers, or puts it synchronously with a timeout in
 * milliseconds.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Dratavo.Domain.Operation;

namespace Dratavo.Domain.IO
{
    public interface IFileUploadService
    {
        Task Upload(
            System.Uri url,
            string filePath,
            IOperationContext operationContext,
            Dictionary<string, string> customHeaders = null,
            int progressInterval = 1);
        void Put(System.Uri url, string filePath, int timeoutMs);
    }
}
