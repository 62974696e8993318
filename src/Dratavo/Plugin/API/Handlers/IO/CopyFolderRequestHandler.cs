/*
 * Copies a directory from source to destination asynchronously through the file-system service and
 * reports success once the copy task completes.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using FenlaLia.Contract;
using Dratavo.Domain.IO;
using Dratavo.Plugin.API.Requests.IO;
using Dratavo.Plugin.Request;

namespace Dratavo.Plugin.API.Handlers.IO
{
    internal class CopyFolderRequestHandler : IORequestHandler<CopyFolderRequest>
    {
        private readonly IFileSystemService _fileSystemService;

        public CopyFolderRequestHandler(
          IConcurrentRequestExecutor requestExecutor,
          IFileSystemService fileService
        ) : base(requestExecutor)
        {
            _fileSystemService = fileService;
        }

        protected override async Task HandleRequest(CopyFolderRequest request, CancellationToken cancellationToken)
        {
            // The copy is awaited before the callback, so success is reported only after it
            // finishes; a fault in the copy task propagates instead.
            await _fileSystemService.CopyDirectoryAsync(request.Source, request.Destination);
            request.Callback(new(true));
        }
    }
}
