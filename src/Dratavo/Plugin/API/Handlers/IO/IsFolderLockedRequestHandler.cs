/*
 * Reports whether any file in a folder tree is locked. It runs a recursive check starting from a
 * DirectoryInfo built on the requested path and passes the resulting boolean straight to the
 * callback result's constructor.
 */
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using FenlaLia.Contract;
using Dratavo.Plugin.API.Requests.IO;
using Dratavo.Plugin.Request;
using Dratavo.Radium.Utilities;

namespace Dratavo.Plugin.API.Handlers.IO
{
    internal class IsFolderLockedRequestHandler : IORequestHandler<IsFolderLockedRequest>
    {
        public IsFolderLockedRequestHandler(IConcurrentRequestExecutor requestExecutor) : base(requestExecutor)
        {
        }

        protected override Task HandleRequest(IsFolderLockedRequest request, CancellationToken cancellationToken)
        {
            request.Callback(new CallbackResult<bool>(FolderUtility.AreAnyFilesLockedRecursive(new DirectoryInfo(request.FolderPath))));
            return Task.CompletedTask;
        }
    }
}
