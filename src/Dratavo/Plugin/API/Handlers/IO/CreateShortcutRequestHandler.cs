/*
 * Creates a shortcut named by the request's link name at the shortcut path, pointing at the
 * destination and using the given icon file, through the file-system service.
 */
using System.Threading;
using System.Threading.Tasks;
using FenlaLia.Contract;
using Dratavo.Domain.IO;
using Dratavo.Plugin.API.Requests.IO;
using Dratavo.Plugin.Request;

namespace Dratavo.Plugin.API.Handlers.IO
{
    internal class CreateShortcutRequestHandler : IORequestHandler<CreateShortcutRequest>
    {
        private readonly IFileSystemService _fileSystemService;
        
        public CreateShortcutRequestHandler(
          IConcurrentRequestExecutor requestExecutor,
          IFileSystemService fileService
        ) : base(requestExecutor)
        {
            _fileSystemService = fileService;
        }

        protected override Task HandleRequest(CreateShortcutRequest request, CancellationToken cancellationToken)
        {

            _fileSystemService.CreateShortcut(request.LinkName, request.ShortcutPath, request.Destination, request.IconFilePath);
            // There is no try block here: if CreateShortcut throws, this success callback is
            // skipped and the exception leaves HandleRequest.
            request.Callback(new(true));
            return Task.CompletedTask;
        }
    }
}
