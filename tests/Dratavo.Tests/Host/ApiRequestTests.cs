/*
 * Sends API requests through the safe mediator, built from the application's mediator and event
 * modules, with an initialization service that reports it was never initialized. Send gives each
 * request a callback that completes a TaskCompletionSource, so a test can await whatever answer
 * the handler gives. One test checks a request that works before init, and the other a request
 * that is refused.
 */
using System;
using System.Threading.Tasks;
using Autofac;
using Dratavo.Common.Sentry;
using Dratavo.Common.Threading;
using Dratavo.Domain.Settings;
using Dratavo.Logging;
using Dratavo.Plugin.API.Requests;
using Dratavo.Plugin.API.Requests.Lifecycle;
using Dratavo.Plugin.App.Services;
using Dratavo.Plugin.Request;
using FenlaLia.Contract;
using Xunit;

namespace Dratavo.Tests.Host
{
    /// <summary>
    /// API calls as the adapter sends them: a request through the safe mediator to its handler,
    /// which answers on the request's callback.
    /// </summary>
    public class ApiRequestTests
    {
        private class NotInitialized : IInitializationService
        {
            /// <summary>
            /// Reports not initialized, and VerifyInitialization throws with the message the second
            /// test expects as the callback error.
            /// </summary>
            public bool IsInitialized => false;
            public Task Initialize(InitializationSettings settings) => Task.CompletedTask;
            public Task VerifyInitialization() => throw new InitializationException("not initialized");
            public Task MigrateTwitchAsync(bool overrideExisting) => Task.CompletedTask;
            public void Dispose() { }
        }

        private static ISafeMediator Mediator()
        {
            var builder = new ContainerBuilder();
            builder.RegisterModule<Dratavo.TechService.Events.EventsModule>();
            builder.RegisterModule<Dratavo.Plugin.App.MediatorModule>();
            builder.RegisterType<Dratavo.Plugin.SafeMediator>().As<ISafeMediator>();
            // One shared executor is registered under both executor interfaces, so each interface
            // resolves the same instance.
            builder.RegisterType<ExclusiveRequestExecutor>().As<IExclusiveRequestExecutor>().As<Dratavo.Plugin.IRequestExecutor>().SingleInstance();
            builder.RegisterType<ExclusiveTaskScheduler>().As<IExclusiveTaskScheduler>().SingleInstance();
            builder.RegisterInstance(new Dratavo.TechService.Sentry.SentryService(false)).As<ISentryService>();
            builder.RegisterInstance(new Dratavo.Tests.Services.RecordingLogger()).As<ILogger>();
            builder.RegisterInstance(new NotInitialized()).As<IInitializationService>();
            return builder.Build().Resolve<ISafeMediator>();
        }

        private static async Task<CallbackResult> Send(Func<Action<object>, ApiRequestBase> request)
        {
            var answer = new TaskCompletionSource<CallbackResult>();
            // TrySetResult keeps a second callback from throwing. The send is awaited first and
            // then the answer, since the callback may complete at any time.
            await Mediator().SafeSend(request(result => answer.TrySetResult((CallbackResult)result)));
            return await answer.Task;
        }

        [Fact]
        public async Task GetAgentStateAnswersInitializingBeforeInit()
        {
            var result = await Send(callback => new GetAgentStateRequest(callback));

            Assert.True(result.success);
            Assert.Equal(AgentState.Initializng, ((CallbackResult<AgentState>)result).data);
        }

        [Fact]
        public async Task ACallThatNeedsInitAnswersWithTheErrorBeforeInit()
        {
            var result = await Send(callback => new RunningTasksCountRequest(callback));

            Assert.False(result.success);
            // The InitializationException message reaches the callback as the error, with success
            // false.
            Assert.Equal("not initialized", result.error);
        }
    }
}
