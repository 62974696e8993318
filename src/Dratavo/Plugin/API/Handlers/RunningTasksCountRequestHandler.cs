/*
 * Answers with the value of the static InstallTaskManager.AllQueueCount, read once when the
 * request is handled and returned as successful int callback data.
 */
using System.Threading;
using System.Threading.Tasks;
using FenlaLia.Contract;
using Dratavo.Plugin.API.Requests;
using Dratavo.Plugin.App.Services;
using Dratavo.Plugin.Request;
using Dratavo.Radium.InstallManagement;

namespace Dratavo.Plugin.API.Handlers
{
    internal class RunningTasksCountRequestHandler : AsyncApiRequestHandlerBase<RunningTasksCountRequest>
    {
        /// <summary>
        /// The handler needs no services of its own, so the constructor only forwards the executor
        /// and the initialization service to the base.
        /// </summary>
        public RunningTasksCountRequestHandler(IExclusiveRequestExecutor requestExecutor, IInitializationService initializationService) : base(requestExecutor, initializationService, verifyAPIInitialization: true)
        {
        }

        protected override Task HandleRequest(RunningTasksCountRequest request, CancellationToken cancellationToken)
        {
            var result = new CallbackResult<int>(success: true) { data = InstallTaskManager.AllQueueCount };

            request.Callback(result);

            return Task.CompletedTask;
        }
    }
}
