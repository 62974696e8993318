/*
 * Gathers the command lines of processes matching a name. The JSON argument string is parsed into
 * GetProcessesCommandLineByNameArgs and its name is logged. The parsed arguments then go to the
 * process checker, and the resulting ProcessCommandLineInfo array is returned in a successful
 * callback.
 */
using System.Threading;
using System.Threading.Tasks;
using FenlaLia.Contract;
using FenlaLia.Contract.IO;
using Dratavo.Logging;
using Dratavo.Plugin.API.Requests.IO;
using Dratavo.Plugin.Request;
using Dratavo.TechService.Processes;

namespace Dratavo.Plugin.API.Handlers.IO
{
    internal class GetProcessesCommandLineByNameRequestHandler : IORequestHandler<GetProcessesCommandLineByNameRequest>
    {
        private readonly ILogger _logger;
        private readonly IProcessChecker _processChecker;

        public GetProcessesCommandLineByNameRequestHandler(ILogger logger, IConcurrentRequestExecutor requestExecutor, IProcessChecker processChecker)
            : base(requestExecutor)
        {
            _logger = logger;
            _processChecker = processChecker;
        }

        protected override Task HandleRequest(GetProcessesCommandLineByNameRequest request, CancellationToken cancellationToken)
        {
            // Parsing comes first because both the log lines and the checker call read the parsed
            // Name. A malformed argument string throws before anything is logged.
            var processesCommandLinesByNameArgs = GetProcessesCommandLineByNameArgs.FromJson(request.Args);
            _logger.Info($"Getting command line args of processes named {processesCommandLinesByNameArgs.Name}");
            var processes = _processChecker.GetProcessesWithCommandLineByName(processesCommandLinesByNameArgs);

            request.Callback(new CallbackResult<ProcessCommandLineInfo[]>(true) { data = processes });
            // These entries are written only after the callback has returned, so a failing lookup
            // leaves only the opening log line.
            _logger.Info($"Got processes {processesCommandLinesByNameArgs.Name} commandline args");
            _logger.Info($"Got command line args of processes named {processesCommandLinesByNameArgs.Name}");
            return Task.CompletedTask;
        }
    }
}
