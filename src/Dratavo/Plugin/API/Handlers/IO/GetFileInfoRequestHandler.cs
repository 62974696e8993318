/*
 * Returns a file's last-write time, creation time and length from the file-system service, with
 * both times converted by ToUnixMs. The values are packed into an anonymous object with the
 * properties lastModified, created and size.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using FenlaLia.Contract;
using Dratavo.Domain.IO;
using Dratavo.Logging;
using Dratavo.Plugin.API.Requests.IO;
using Dratavo.Plugin.Request;

namespace Dratavo.Plugin.API.Handlers.IO
{
    internal class GetFileInfoRequestHandler : IORequestHandler<GetFileInfoRequest>
    {
        private readonly IFileSystemService _fileSystemService;

        public GetFileInfoRequestHandler(
            IConcurrentRequestExecutor requestExecutor,
            IFileSystemService fileService
        ) : base(requestExecutor)
        {
            _fileSystemService = fileService;
        }

        protected override Task HandleRequest(GetFileInfoRequest request, CancellationToken cancellationToken)
        {
            var fileInfo = _fileSystemService.GetFileInfo(request.Path);
            // The anonymous object takes its property names from these local variable names, so
            // renaming a local changes the shape of the data sent back.
            var lastModified = fileInfo.LastWriteTime.ToUnixMs();
            var created = fileInfo.CreationTime.ToUnixMs();
            var size = fileInfo.Length;

            request.Callback(new CallbackResult<object>(true)
            {
                data = new
                {
                    lastModified,
                    created,
                    size
                }
            });

            return Task.CompletedTask;
        }
    }
}
