/*
 * Lists the entries of a zip archive. The JSON argument string is parsed into GetZipEntriesArgs,
 * its FilePath goes to the archive service, and the ZipEntryInfo array comes back in the callback.
 */
using System.Threading;
using System.Threading.Tasks;
using FenlaLia.Contract;
using FenlaLia.Contract.IO;
using Dratavo.Domain.IO;
using Dratavo.Plugin.API.Requests.IO;
using Dratavo.Plugin.Request;

namespace Dratavo.Plugin.API.Handlers.IO
{
    internal class GetZipEntriesRequestHandler : IORequestHandler<GetZipEntriesRequest>
    {
        private readonly IFileArchiveService _fileArchiveService;

        public GetZipEntriesRequestHandler(IConcurrentRequestExecutor requestExecutor, IFileArchiveService fileArchiveService)
            : base(requestExecutor)
        {
            _fileArchiveService = fileArchiveService;
        }

        protected override Task HandleRequest(GetZipEntriesRequest request, CancellationToken cancellationToken)
        {
            var args = GetZipEntriesArgs.FromJson(request.Args);
            var entries = _fileArchiveService.GetZipEntries(args.FilePath);

            // The entries are passed to the result's constructor, not set through data alongside a
            // success flag as most sibling handlers do.
            request.Callback(new CallbackResult<ZipEntryInfo[]>(entries));
            return Task.CompletedTask;
        }
    }
}
