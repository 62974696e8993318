/*
 * Starts a process from JSON-encoded arguments and returns the mapped run result. When monitoring
 * is requested, the running process is wrapped, stored in the process repository and hooked to the
 * event bus. The wrapper gets a callback that deletes its own repository entry by id, the same
 * repository KillProcessRequestHandler deletes from.
 */
using System.Threading;
using System.Threading.Tasks;
using FenlaLia.Contract;
using FenlaLia.Contract.IO;
using Dratavo.Domain.Events;
using Dratavo.Domain.IO;
using Dratavo.Model.Mapping;
using Dratavo.Plugin.API.Requests.IO;
using Dratavo.Plugin.Request;
using Dratavo.TechService.IO;
using Dratavo.TechService.Processes;
using Client = FenlaLia;

namespace Dratavo.Plugin.API.Handlers.IO
{
    internal class RunProcessRequestHandler : IORequestHandler<RunProcessRequest>
    {
        private readonly IEventBusService _eventBusService;
        private readonly IModelMapper _modelMapper;
        private readonly IProcessRepository _processRepository;
        private readonly IProcessRunner _processRunner;

        public RunProcessRequestHandler(IConcurrentRequestExecutor requestExecutor, IModelMapper modelMapper, IProcessRunner processRunner,
                                        IProcessRepository processRepository, IEventBusService eventBusService) : base(requestExecutor)
        {
            _modelMapper = modelMapper;
            _processRunner = processRunner;
            _processRepository = processRepository;
            _eventBusService = eventBusService;
        }

        protected override Task HandleRequest(RunProcessRequest request, CancellationToken cancellationToken)
        {
            var runProcessArgs = RunProcessArgs.FromJson(request.RunProcessArgs);

            var monitorProcess = runProcessArgs.MonitorProcess;
            // Monitoring forces both output streams on. For example, with MonitorProcess true and
            // ReadStdout false, readStdout still comes out true.
            var readStdout = runProcessArgs.ReadStdout || monitorProcess;
            var readStderr = runProcessArgs.ReadStderr || monitorProcess;

            // The parsed options, the two derived read flags and monitorProcess all go into one
            // RunProcessCommand, with the environment variables passed as a named argument.
            var runProcessResult = _processRunner.Run(new RunProcessCommand(runProcessArgs.FilePath, runProcessArgs.Arguments,
                runProcessArgs.WorkingDirectory, runProcessArgs.CreateNoWindow, runProcessArgs.UseShell, runProcessArgs.WaitForExit,
                runProcessArgs.Timeout, readStdout, readStderr, monitorProcess, environmentVariables: runProcessArgs.EnvironmentVariables));

            if (monitorProcess)
            {
                var runningProcess = new RunningProcess(runProcessResult.Process, runProcessArgs.OutputLogsFilePath, _eventBusService,
                                                        id => _processRepository.Delete(id));

                // The wrapper is added before RegisterEvents, so its entry is already in the
                // repository by the time its registered events can invoke the delete callback.
                _processRepository.Add(runningProcess);
                runningProcess.RegisterEvents();
            }

            // The Client alias spells out the FenlaLia contract type that the runner's result is
            // mapped to before it goes back in the callback.
            var result = _modelMapper.Map<Client.Contract.IO.RunProcessResult>(runProcessResult);
            request.Callback(new CallbackResult<Client.Contract.IO.RunProcessResult>(true) {data = result});
            return Task.CompletedTask;
        }
    }
}
