/*
 * Creates a folder when asked and then reports success through the request's callback. The
 * callback runs only after CreateFolder returns, so if that call throws, no success result is sent
 * from this method.
 */
using Dratavo.Domain.Platform;
using Dratavo.Plugin.API.Requests;
using Dratavo.Plugin.App.Services;
using FenlaLia.Contract;
using System.Threading;
using System.Threading.Tasks;

namespace Dratavo.Plugin.API.Handlers;

internal class CreateFolderRequestHandler  : AsyncApiRequestHandlerBase<CreateFolderRequest>
{
    private readonly IFileSystemService _fileSystemService;
    /// <summary>
    /// Unlike the other handlers shown, this one passes false as the third base-constructor
    /// argument.
    /// </summary>
    public CreateFolderRequestHandler(
        IRequestExecutor requestExecutor,
        IInitializationService initializationService,
        IFileSystemService fileService)
        : base(requestExecutor, initializationService, false)
    {
        _fileSystemService = fileService;
    }

    protected override Task HandleRequest(CreateFolderRequest request, CancellationToken cancellationToken)
    {
        _fileSystemService.CreateFolder(request.Folder);
        request.Callback(new CallbackResult(true, "", ""));
        return Task.CompletedTask;
    }
}
