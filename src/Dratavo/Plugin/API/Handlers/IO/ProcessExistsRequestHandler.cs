/*
 * Checks through the process checker whether a process with the requested id exists and returns
 * the answer in a callback result. That result is built with true even when the process is absent,
 * so data, not the flag, holds whether it was found.
 */
using System.Threading;
using System.Threading.Tasks;
using FenlaLia.Contract;
using Dratavo.Plugin.API.Requests.IO;
using Dratavo.Plugin.Request;
using Dratavo.TechService.Processes;

namespace Dratavo.Plugin.API.Handlers.IO
{
    internal class ProcessExistsRequestHandler : IORequestHandler<ProcessExistsRequest>
    {
        private readonly IProcessChecker _processChecker;

        public ProcessExistsRequestHandler(IConcurrentRequestExecutor requestExecutor, IProcessChecker processChecker)
            : base(requestExecutor)
        {
            _processChecker = processChecker;
        }

        protected override Task HandleRequest(ProcessExistsRequest request, CancellationToken cancellationToken)
        {
            var processExists = _processChecker.ProcessExists(request.ProcessId);

            request.Callback(new CallbackResult<bool>(true) { data = processExists });
            return Task.CompletedTask;
        }
    }
}
