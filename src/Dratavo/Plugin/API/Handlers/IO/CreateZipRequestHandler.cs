/*
 * Builds a ZIP archive from a JSON description. The request's argument string is parsed into
 * CreateZipArgs, and each entry becomes a ZipEntry. The archive service then writes the entries to
 * the ZIP file path. Failures go back through the callback, with a dedicated disk-full reason, or
 * with the exception message for anything else.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using FenlaLia.Contract;
using FenlaLia.Contract.IO;
using Dratavo.Common.IO;
using Dratavo.Domain.IO;
using Dratavo.Logging;
using Dratavo.Plugin.API.Requests.IO;
using Dratavo.Plugin.Request;

namespace Dratavo.Plugin.API.Handlers.IO
{
    internal class CreateZipRequestHandler : IORequestHandler<CreateZipRequest>
    {
        private readonly IFileArchiveService _fileArchiveService;

        public CreateZipRequestHandler(
            IConcurrentRequestExecutor requestExecutor,
            IFileArchiveService fileArchiveService
        ) : base(requestExecutor)
        {
            _fileArchiveService = fileArchiveService;
        }

        protected override Task HandleRequest(CreateZipRequest request, CancellationToken cancellationToken)
        {
            try
            {
                var createZipArgs = CreateZipArgs.FromJson(request.CreateZipArgs);
                // An empty entry list is rejected before the archive service is called, so no ZIP
                // file is written for it.
                if (createZipArgs.Entries.Count == 0)
                {
                    request.Callback(new CallbackResult<string>(false, "No entries found to zip", null));
                    return Task.CompletedTask;
                }

                // Select is lazy, so each ZipEntry is built while ZipEntries enumerates the
                // sequence, still inside this try.
                var entries = createZipArgs.Entries.Select(e => new ZipEntry(e.Name, e.SourcePath, e.ArchivePath, e.IsDirectory));
                _fileArchiveService.ZipEntries(createZipArgs.ZipFilePath, entries);
            
                request.Callback(new(true));
            }
            catch(Exception ex) when (ex.IsExceptionIsDiskFull())
            {
                // This catch is reached only for exceptions that IsExceptionIsDiskFull accepts;
                // all others, including any thrown by FromJson, fall to the general catch below.
                Logger.Error(ex, "Disk full creating ZIP archive");
                request.Callback(new(false, ex.Message, FileSystemErrorReason.NotEnoughSpaceOnTheDisk.ToString()));
            }
            catch (Exception e)
            {
                request.Callback(new(false, e.Message));
            }

            return Task.CompletedTask;
        }
    }
}
