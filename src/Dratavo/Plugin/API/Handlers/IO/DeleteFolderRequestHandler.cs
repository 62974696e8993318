/*
 * Deletes the folder at the request's path through the file-system service and reports success on
 * the callback.
 */
using System.Threading;
using System.Threading.Tasks;
using FenlaLia.Contract;
using Dratavo.Domain.IO;
using Dratavo.Plugin.API.Requests.IO;
using Dratavo.Plugin.Request;

namespace Dratavo.Plugin.API.Handlers.IO
{
    internal class DeleteFolderRequestHandler : IORequestHandler<DeleteFolderRequest>
    {
        private readonly IFileSystemService _fileSystemService;

        public DeleteFolderRequestHandler(
            IFileSystemService fileSystemService,
            IConcurrentRequestExecutor requestExecutor
        ) : base(requestExecutor)
        {
            _fileSystemService = fileSystemService;
        }

        protected override Task HandleRequest(
            DeleteFolderRequest request,
            CancellationToken cancellationToken
        )
        {
            // The second argument is fixed to true for every request. If DeleteFolder throws, the
            // success callback below is skipped.
            _fileSystemService.DeleteFolder(request.FolderPath, true);

            request.Callback(new(true));

            return Task.CompletedTask;
        }
    }
}
