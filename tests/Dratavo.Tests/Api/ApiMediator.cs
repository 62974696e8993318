/*
 * Builds a new Autofac container for each call, holding the program's event, mediator and mapper
 * modules, one shared exclusive request executor and scheduler, a Sentry service constructed with
 * false, a recording logger and an initialization stub, and then adds the test's own
 * registrations. The request is built around a callback that completes a TaskCompletionSource, so
 * Send resolves with whatever the handler calls back, not when SafeSend returns.
 */
using System;
using System.Threading.Tasks;
using Autofac;
using Dratavo.Common.Sentry;
using Dratavo.Common.Threading;
using Dratavo.Logging;
using Dratavo.Plugin.API.Requests;
using Dratavo.Plugin.App.Services;
using Dratavo.Plugin.Request;
using Dratavo.Tests.Services;
using FenlaLia.Contract;

namespace Dratavo.Tests.Api
{
    /// <summary>
    /// One API call as the adapter sends it: through the program's mediator and request executor to
    /// its handler, with the services a test registers; answers what the handler calls back.
    /// </summary>
    internal static class ApiMediator
    {
        /// <summary>
        /// Reports initialized and makes every call a no-op, so handlers that check initialization
        /// go ahead.
        /// </summary>
        private class Initialized : IInitializationService
        {
            public bool IsInitialized => true;
            public Task Initialize(Dratavo.Domain.Settings.InitializationSettings settings) => Task.CompletedTask;
            public Task VerifyInitialization() => Task.CompletedTask;
            public Task MigrateTwitchAsync(bool overrideExisting) => Task.CompletedTask;
            public void Dispose() { }
        }

        public static async Task<CallbackResult> Send(Action<ContainerBuilder> register, Func<Action<object>, ApiRequestBase> request)
        {
            var builder = new ContainerBuilder();
            builder.RegisterModule<Dratavo.TechService.Events.EventsModule>();
            builder.RegisterModule<Dratavo.Plugin.App.MediatorModule>();
            builder.RegisterModule<Dratavo.Plugin.Mappers.MappersModule>();
            builder.RegisterType<Dratavo.Plugin.SafeMediator>().As<ISafeMediator>();
            builder.RegisterType<ExclusiveRequestExecutor>().As<IExclusiveRequestExecutor>().As<Dratavo.Plugin.IRequestExecutor>().SingleInstance();
            builder.RegisterType<ExclusiveTaskScheduler>().As<IExclusiveTaskScheduler>().SingleInstance();
            builder.RegisterInstance(new Dratavo.TechService.Sentry.SentryService(false)).As<ISentryService>();
            builder.RegisterInstance(new RecordingLogger()).As<ILogger>();
            builder.RegisterInstance(new Initialized()).As<IInitializationService>();
            // The test's registrations come last, and Autofac resolves a service registered twice
            // to its last registration, so a test can replace any default above.
            register(builder);
            // The container is disposed when Send returns, which is after the handler's answer has
            // arrived.
            using var container = builder.Build();
            var answer = new TaskCompletionSource<CallbackResult>();
            // The cast runs inside the handler's callback, so an answer that is not a
            // CallbackResult throws there. If the handler never calls back, the awaited answer
            // never completes.
            await container.Resolve<ISafeMediator>().SafeSend(request(r => answer.TrySetResult((CallbackResult)r)));
            return await answer.Task;
        }
    }
}
