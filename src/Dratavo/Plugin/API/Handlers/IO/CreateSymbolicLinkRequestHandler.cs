/*
 * Handles a create-symbolic-link request: the untyped payload is parsed as JSON, its source,
 * destination and file flag go to the link service, and success is reported through the request's
 * callback.
 */
using FenlaLia.Contract;
using FenlaLia.Contract.IO;
using Dratavo.Domain.IO;
using Dratavo.Plugin.API.Requests.IO;
using Dratavo.Plugin.Request;
using System.Threading;
using System.Threading.Tasks;

namespace Dratavo.Plugin.API.Handlers.IO
{
    internal class CreateSymbolicLinkRequestHandler : IORequestHandler<CreateSymbolicLinkRequest>
    {
        private readonly ISymbolicLinkService _fileSymbolicLinkService;
        public CreateSymbolicLinkRequestHandler(IConcurrentRequestExecutor requestExecutor, ISymbolicLinkService fileSymbolicLinkService) : base(requestExecutor)
        {
            this._fileSymbolicLinkService = fileSymbolicLinkService;
        }

        protected override Task HandleRequest(CreateSymbolicLinkRequest request, CancellationToken cancellationToken)
        {
            CreateSymbolicLinkArgs args = CreateSymbolicLinkArgs.FromJson(request.CreateSymbolicLinkArgs);
            _fileSymbolicLinkService.Create(args.Source, args.Destination, args.IsFile);

            // Reached only when parsing and Create return without throwing; the work is
            // synchronous, so a completed task is returned.
            request.Callback(new CallbackResult(true, "", ""));

            return Task.CompletedTask;
        }
    }
}
