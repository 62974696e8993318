/*
 * Terminates a process by id. The id is first dropped from the process repository, then the
 * process killer is asked to kill the process, and the kill outcome is returned in the callback.
 * Finally a ProcessExitedEvent marked as terminated by the app is published on the event bus.
 */
using System.Threading;
using System.Threading.Tasks;
using FenlaLia.Contract;
using Dratavo.Domain.Events;
using Dratavo.Domain.Events.IO;
using Dratavo.Domain.IO;
using Dratavo.Plugin.API.Requests.IO;
using Dratavo.Plugin.Request;
using Dratavo.TechService.Processes;

namespace Dratavo.Plugin.API.Handlers.IO
{
    internal class KillProcessRequestHandler : IORequestHandler<KillProcessRequest>
    {
        private readonly IEventBusService _eventBusService;

        private readonly IProcessKiller _processKiller;
        private readonly IProcessRepository _processRepository;

        public KillProcessRequestHandler(IConcurrentRequestExecutor requestExecutor, IProcessKiller processKiller, IEventBusService eventBusService,
                                         IProcessRepository processRepository) : base(requestExecutor)
        {
            _processKiller = processKiller;
            _eventBusService = eventBusService;
            _processRepository = processRepository;
        }

        protected override Task HandleRequest(KillProcessRequest request, CancellationToken cancellationToken)
        {
            // The repository entry is removed before the kill is tried, so it is gone even when
            // Kill reports false.
            _processRepository.Delete(request.ProcessId);
            var killed = _processKiller.Kill(request.ProcessId);

            request.Callback(new CallbackResult<bool>(true) {data = killed});
            // This event is published whether or not the kill succeeded, and only after the
            // callback has run.
            _eventBusService.Publish(new ProcessExitedEvent(request.ProcessId, null, terminatedByApp: true));
            return Task.CompletedTask;
        }
    }
}
