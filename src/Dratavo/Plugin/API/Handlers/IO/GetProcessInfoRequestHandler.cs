/*
 * Looks up information about a process by its id through the process checker and returns it in a
 * successful callback.
 */
using System.Threading;
using System.Threading.Tasks;
using FenlaLia.Contract;
using Dratavo.Plugin.API.Requests.IO;
using Dratavo.Plugin.Request;
using Dratavo.TechService.Processes;

namespace Dratavo.Plugin.API.Handlers.IO
{
    internal class GetProcessInfoRequestHandler : IORequestHandler<GetProcessInfoRequest>
    {
        private readonly IProcessChecker _processChecker;

        public GetProcessInfoRequestHandler(IConcurrentRequestExecutor requestExecutor, IProcessChecker processChecker) : base(requestExecutor)
        {
            _processChecker = processChecker;
        }

        protected override Task HandleRequest(GetProcessInfoRequest request, CancellationToken cancellationToken)
        {
            ProcessInfo info = _processChecker.GetProcessInfo(request.ProcessId);

            // The result's generic parameter is object, so the callback carries the ProcessInfo
            // without exposing its static type in the result.
            request.Callback(new CallbackResult<object>(true) { data = info });
            return Task.CompletedTask;
        }
    }
}
