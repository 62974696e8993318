/*
 * Registers shared infrastructure services with the Autofac container builder: JSON parsing,
 * registry access, process control, task schedulers and queues, networking, HTTP requests and TCP
 * round trips. Services marked SingleInstance are created once per container and shared by every
 * consumer. The schedulers and queues set no lifetime, so Autofac's default builds a new instance
 * for each resolution. AsSelf lets those types be resolved by their concrete class as well as by
 * their interface.
 */
using Autofac;
using Dratavo.Common.IO;
using Dratavo.Common.Sentry;
using Dratavo.Common.Threading;
using Dratavo.Common.Win.Reg;
using Dratavo.Server.Communication.Networking;

namespace Dratavo.Plugin
{
    internal class CommonModule : Module
    {
        #region Module Implementation

        /// <inheritdoc />
        protected override void Load(ContainerBuilder builder)
        {
            builder
                .RegisterType<JsonFileParser>()
                .As<IJsonFileParser>()
                .SingleInstance();

            builder
                .RegisterType<RegistryService>()
                .As<IRegistryService>()
                .SingleInstance();

            builder
                .RegisterType<Common.Win.ProcessService.ProcessService>()
                .As<Common.Win.ProcessService.IProcessService>()
                .SingleInstance();

            // With no lifetime set, two components that depend on IExclusiveTaskScheduler each get
            // their own scheduler rather than sharing one.
            builder
                .RegisterType<ExclusiveTaskScheduler>()
                .AsSelf()
                .As<IExclusiveTaskScheduler>();

            builder
                .RegisterType<ConcurrentTaskScheduler>()
                .AsSelf()
                .As<IConcurrentTaskScheduler>();

            builder
                .RegisterType<SerialQueue>()
                .AsSelf()
                .As<ISerialQueue>();

            builder
                .RegisterType<TaskQueue>()
                .AsSelf()
                .As<ITaskQueue>();

            // As a singleton, every component that depends on INetworkManager shares this one
            // network manager.
            builder
                .RegisterType<NetworkManager>()
                .AsSelf()
                .As<INetworkManager>()
                .SingleInstance();

            builder
                .RegisterType<HttpRequestsService>()
                .AsSelf()
                .As<IHttpRequestService>()
                .SingleInstance();

            builder
                .RegisterType<TcpRoundTripService>()
                .As<ITcpRoundTripService>()
                .SingleInstance();
        }

        #endregion
    }
}
