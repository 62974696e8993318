/*
 * Builds the plugin's Autofac container from an API adapter and a Sentry flag, then exposes a few
 * services by resolving them from that container each time a property is read. Bootstrap must run
 * before any property is used, because _container is assigned only at its last step. Dispose
 * releases the container, and Autofac then disposes the instances it owns, such as the Sentry SDK
 * handle.
 */
using System;
using Autofac;
using Dratavo.AppService;
using Dratavo.AppService.Mods;
using FenlaLia.Contract.Agent;
using Dratavo.Common.Sentry;
using Dratavo.Domain.Events;
using Dratavo.Model.Mapping;
using Dratavo.Plugin.Request;
using Dratavo.Plugin.Utilities;
using Dratavo.Radium.AddonSync;
using Dratavo.Radium.Games;
using Dratavo.TechService;
using Dratavo.TechService.Sentry;
using JetBrains.Annotations;

namespace Dratavo.Plugin
{
    internal class PluginBootstrapper : IDisposable   
    {
        #region Properties

        /// <summary>
        /// Stays null until Bootstrap assigns it, so every property below depends on Bootstrap
        /// having run first.
        /// </summary>
        [NotNull]
        private IContainer _container { get; set; }
        
        #endregion

        /// <summary>
        /// Application services
        /// </summary>
        [NotNull]
        public IInstalledModsAppService InstalledModsAppService =>
            _container.Resolve<IInstalledModsAppService>();

        /// <summary>
        /// Plugin request executor
        /// </summary>
        [NotNull]
        public IExclusiveRequestExecutor RequestExecutor =>
            _container.Resolve<IExclusiveRequestExecutor>();

        /// <summary>
        /// Plugin agent notifications
        /// </summary>
        [NotNull]
        public ISafeMediator SafeMediator =>
            _container.Resolve<ISafeMediator>();

        /// <summary>
        /// The model mapper
        /// </summary>
        [NotNull]
#pragma warning disable CS8602 // Dereference of a possibly null reference.
        public IModelMapper ModelMapper => _container.Resolve<IModelMapper>();
#pragma warning restore CS8602 // Dereference of a possibly null reference.

        #region Methods

        /// <summary>
        /// Bootstraps the plugin
        /// </summary>
        /// <param name="apiAdapter">API adapter</param>
        /// <param name="shouldInitializeSentry">Check to enable Sentry SDK service</param>
        public void Bootstrap(APIAdapter apiAdapter, bool shouldInitializeSentry)
        {
            var builder = new ContainerBuilder();

            // When Sentry is enabled, the handle returned by SentrySdk.Init is registered, so
            // disposing the container also disposes that handle.
            if (shouldInitializeSentry)
            {
                builder.RegisterInstance(InitializeSentry());
            }

            // SentryService gets the same flag and is always registered, so ISentryService can be
            // resolved even when Sentry is off.
            var sentryService = new SentryService(shouldInitializeSentry);

            builder.RegisterInstance(sentryService)
                .As<ISentryService>();

            // API adapter
            builder.RegisterInstance(apiAdapter)
                .As<IAgentEvents>()
                .As<Domain.Events.IAgentNotifications>()
                .SingleInstance();
            // The same adapter object is registered a second time for the delegate interfaces.
            // Every one of these interfaces resolves to that one instance.
            builder.RegisterInstance(apiAdapter)
                .As<IDratavoDelegate>()
                .As<IGameInstanceDatabaseDelegate>()
                .As<ISyncManagerDelegate>()
                .As<IMinecraftDelegate>()
                .SingleInstance();

            // Safe Mediator
            builder.RegisterType<SafeMediator>()
                .As<ISafeMediator>()
                .SingleInstance();

            // PluginModule adds the remaining modules. Its request executors depend on the
            // ISentryService registered above.
            builder.RegisterModule<PluginModule>();

            // A second call to Bootstrap would replace this reference and leave the earlier
            // container undisposed.
            this._container = builder.Build();
        }

        #endregion

        #region IDisposable Implementation

        public void Dispose()
        {
            // The null-conditional call lets Dispose be called before Bootstrap without throwing.
            this._container?.Dispose();
        }

        /// <summary>
        /// Initializes the sentry SDK
        /// </summary>
        /// <returns>IDisposable</returns>
        private IDisposable InitializeSentry()
        {
            return Sentry.SentrySdk.Init(o =>
            {
                // The DSN comes from the SENTRY_DSN setting; without it (empty DSN) the SDK stays disabled.
                o.Dsn = Environment.GetEnvironmentVariable("SENTRY_DSN") ?? "";
                // The release string is the executing assembly's version, or 0.0 when the version
                // cannot be read.
                o.Release = Utils.GetApplicationVersion().ToString();
                // A sample rate of 0.05 sends about one error event in twenty.
                o.SampleRate = 0.05f;
            });
        }

        #endregion
    }
}
