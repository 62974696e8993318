/*
 * Finds processes by name. The request carries its arguments as a JSON string, which is parsed
 * into GetProcessesByNameArgs and handed to the process checker, and the integer array it returns
 * is sent back in a successful callback.
 */
using System.Threading;
using System.Threading.Tasks;
using FenlaLia.Contract;
using FenlaLia.Contract.IO;
using Dratavo.Plugin.API.Requests.IO;
using Dratavo.Plugin.Request;
using Dratavo.TechService.Processes;

namespace Dratavo.Plugin.API.Handlers.IO
{
    internal class GetProcessesByNameRequestHandler : IORequestHandler<GetProcessesByNameRequest>
    {
        private readonly IProcessChecker _processChecker;

        public GetProcessesByNameRequestHandler(IConcurrentRequestExecutor requestExecutor, IProcessChecker processChecker)
            : base(requestExecutor)
        {
            _processChecker = processChecker;
        }

        protected override Task HandleRequest(GetProcessesByNameRequest request, CancellationToken cancellationToken)
        {
            // A malformed argument string throws here, before the checker is consulted.
            var processesArgs = GetProcessesByNameArgs.FromJson(request.Args);
            var processes = _processChecker.GetProcessesByName(processesArgs);

            request.Callback(new CallbackResult<int[]>(true) { data = processes });
            return Task.CompletedTask;
        }
    }
}
