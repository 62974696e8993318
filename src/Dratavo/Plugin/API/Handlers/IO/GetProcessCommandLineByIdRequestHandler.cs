/*
 * Fetches the command line of one process by its id through the process checker and returns it as
 * a ProcessCommandLineInfo in a successful callback. An info log entry is written before the
 * lookup and another after the callback has been invoked.
 */
using System.Threading;
using System.Threading.Tasks;
using FenlaLia.Contract;
using Dratavo.Logging;
using Dratavo.Plugin.API.Requests.IO;
using Dratavo.Plugin.Request;
using Dratavo.TechService.Processes;

namespace Dratavo.Plugin.API.Handlers.IO
{
    internal class GetProcessCommandLineByIdRequestHandler : IORequestHandler<GetProcessCommandLineByIdRequest>
    {
        private readonly ILogger _logger;
        private readonly IProcessChecker _processChecker;

        public GetProcessCommandLineByIdRequestHandler(ILogger logger, IConcurrentRequestExecutor requestExecutor, IProcessChecker processChecker)
            : base(requestExecutor)
        {
            _logger = logger;
            _processChecker = processChecker;
        }

        protected override Task HandleRequest(GetProcessCommandLineByIdRequest request, CancellationToken cancellationToken)
        {
            _logger.Info($"Getting process {request.ProcessId} commandline args");
            // If this lookup throws, the second log entry is not written and no callback is sent
            // from this handler.
            var process = _processChecker.GetProcessWithCommandLineById(request.ProcessId);

            request.Callback(new CallbackResult<ProcessCommandLineInfo>(true) { data = process });
            _logger.Info($"Got process {request.ProcessId} commandline args");
            return Task.CompletedTask;
        }
    }
}
