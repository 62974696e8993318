/*
 * Reads one entry of a zip archive. The JSON argument string is parsed into ReadZipEntryArgs, and
 * the archive service reads the entry at EntryPath inside the archive at FilePath. The resulting
 * string is passed to the callback result's constructor.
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
    internal class ReadZipEntryRequestHandler : IORequestHandler<ReadZipEntryRequest>
    {
        private readonly IFileArchiveService _fileArchiveService;

        public ReadZipEntryRequestHandler(IConcurrentRequestExecutor requestExecutor, IFileArchiveService fileArchiveService)
            : base(requestExecutor)
        {
            _fileArchiveService = fileArchiveService;
        }

        protected override Task HandleRequest(ReadZipEntryRequest request, CancellationToken cancellationToken)
        {
            // A malformed argument string throws here, before the archive service is called.
            var args = ReadZipEntryArgs.FromJson(request.Args);
            var data = _fileArchiveService.ReadZipEntry(args.FilePath, args.EntryPath);

            request.Callback(new CallbackResult<string>(data));
            return Task.CompletedTask;
        }
    }
}
