/*
 * Registers the logger and both request executors, then adds the other feature modules. The
 * exclusive executor is also exposed as IRequestExecutor, so code asking for the general interface
 * gets the exclusive one, which runs on an exclusive task scheduler. The concurrent executor can
 * be resolved only through its own interface.
 */
using Autofac;
using Dratavo.AppService;
using Dratavo.Compression;
using Dratavo.Domain.Events.Handling;
using Dratavo.Logging;
using Dratavo.Model.Mapping;
using Dratavo.Plugin.App;
using Dratavo.Plugin.Mappers;
using Dratavo.Plugin.Request;
using Dratavo.TechService;

namespace Dratavo.Plugin
{
	internal class PluginModule : Module
    {
        #region Module Implementation

        /// <inheritdoc />
        protected override void Load(ContainerBuilder builder)
        {
            builder
                .RegisterType<DefaultLogger>()
                .As<ILogger>()
                .SingleInstance();

            builder
                .RegisterType<ExclusiveRequestExecutor>()
                .As<IExclusiveRequestExecutor>()
                .As<IRequestExecutor>()
                .SingleInstance();

            builder
                .RegisterType<ConcurrentRequestExecutor>()
                .As<IConcurrentRequestExecutor>()
                .SingleInstance();

            builder
                .RegisterModule<GarreVikModule>();

            // Loading MappersModule builds the AutoMapper configuration from every profile at this
            // point.
            builder
                .RegisterModule<MappersModule>();

            builder
                .RegisterModule<AppServiceModule>();

            builder
                .RegisterModule<TechServiceModule>();

            builder
                .RegisterModule<Db.Migrations.MigrationsModule>();

            builder
                .RegisterModule<MediatorModule>();

            builder
                .RegisterModule<DomainHandlersModule>();

            builder
                .RegisterModule<CompressionModule>();
        }

        #endregion
    }
}
