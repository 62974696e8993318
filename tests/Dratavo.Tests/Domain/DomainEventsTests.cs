/*
 * Builds an Autofac container from the events, mediator and domain handler modules. Through a
 * recording IAgentNotifications, it checks that published domain events reach the notifications
 * once each and in publish order. A second test scans the container's registrations for MediatR
 * handler types and rejects any type registered twice. A third builds the container from the
 * events and domain modules only, then resolves the enabler service and checks its concrete type.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Autofac;
using Dratavo.Domain.Events;
using Dratavo.Domain.Events.Games.Scan;
using Dratavo.Domain.Events.Handling;
using Dratavo.Domain.Events.Operation;
using Dratavo.Domain.Events.Projects.Operation;
using Dratavo.Domain.Projects;
using Dratavo.Domain.Projects.Operation;
using MediatR;
using Xunit;

namespace Dratavo.Tests.Domain
{
    public class DomainEventsTests
    {
        /// <summary>
        /// A fresh container per test keeps recorded calls apart; the tuple returns the same
        /// recorder that is registered, so the test can read what the handlers forwarded.
        /// </summary>
        private static (IContainer, RecordingNotifications) Build()
        {
            var notifications = new RecordingNotifications();
            var builder = new ContainerBuilder();
            builder.RegisterModule<Dratavo.TechService.Events.EventsModule>();
            builder.RegisterModule<Dratavo.Plugin.App.MediatorModule>();
            builder.RegisterModule<DomainHandlersModule>();
            // The handlers receive this recorder as their IAgentNotifications, which is how their
            // calls end up in Calls.
            builder.RegisterInstance(notifications).As<IAgentNotifications>();
            return (builder.Build(), notifications);
        }

        [Fact]
        public async Task APublishedEventReachesItsHandlerOnce()
        {
            var (container, notifications) = Build();
            var bus = container.Resolve<IEventBusService>();

            // Each Publish is awaited before the next, so the recorded order follows publish
            // order, as the exact-sequence assertion requires.
            await bus.Publish(new GamesScanStartedEvent(isComprehensive: true));
            await bus.Publish(new ProjectOperationCompletedEvent(null, OperationCompletionReason.Successful));
            // Both completion events carry a null first argument; Successful should surface as
            // Success true, and Error, with its error reason and message, as false.
            await bus.Publish(new ProjectOperationCompletedEvent(null, OperationCompletionReason.Error, OperationErrorReason.General, "failed"));

            // Three events must yield exactly three entries; a handler run twice for one event
            // would add a duplicate.
            Assert.Equal(new[] { "GamesScanStarted:True", "OperationCompleted:True", "OperationCompleted:False" }, notifications.Calls);
            Assert.Single(container.Resolve<IEnumerable<INotificationHandler<GamesScanStartedEvent>>>());
        }

        [Fact]
        public void TheMediatorAndDomainHandlerModulesRegisterEachHandlerOnce()
        {
            var (container, _) = Build();

            // Takes each registration's concrete type and keeps those implementing
            // INotificationHandler<> or IRequestHandler<,>. It compares by open generic
            // definition, so every closed form counts.
            var handlerTypes = container.ComponentRegistry.Registrations
                .Select(r => r.Activator.LimitType)
                .Where(t => t.GetInterfaces().Any(i => i.IsGenericType && (i.GetGenericTypeDefinition() == typeof(INotificationHandler<>) || i.GetGenericTypeDefinition() == typeof(IRequestHandler<,>))))
                .ToList();

            Assert.Contains(typeof(Dratavo.Domain.Events.Handling.Games.Scan.GamesScanStartedEventHandler), handlerTypes);
            // A handler type registered by two modules appears twice in the list, so Distinct
            // would give a smaller count.
            Assert.Equal(handlerTypes.Count, handlerTypes.Distinct().Count());
        }

        [Fact]
        public void TheProgramsDomainModuleRegistersTheDomainServices()
        {
            // Without the mediator and handler modules, this checks that the events and domain
            // modules plus a logger are enough to resolve the enabler service.
            var builder = new ContainerBuilder();
            builder.RegisterModule<Dratavo.TechService.Events.EventsModule>();
            builder.RegisterModule<Dratavo.Plugin.App.DomainModule>();
            builder.RegisterInstance(new Dratavo.Tests.Services.RecordingLogger()).As<Dratavo.Logging.ILogger>();
            var container = builder.Build();

            // IsType demands the exact class, so a subclass or decorator would fail.
            Assert.IsType<Dratavo.Domain.Services.Projects.Enabler.ProjectEnableService>(container.Resolve<Dratavo.Domain.Projects.Enabler.IProjectEnablerService>());
        }

        /// <summary>
        /// Only the scan-started, completion and initialized methods record; the rest do nothing,
        /// so unrelated notifications leave Calls untouched.
        /// </summary>
        private class RecordingNotifications : IAgentNotifications
        {
            public readonly List<string> Calls = new List<string>();
            public void RaiseGamesScanStarted(bool isComprehensive) => Calls.Add("GamesScanStarted:" + isComprehensive);
            /// <summary>
            /// Recording the Success flag is what tells the successful completion from the failed
            /// one.
            /// </summary>
            public void RaiseProjectOperationCompletedEvent(ProjectOperationCompletedEvent @event) => Calls.Add("OperationCompleted:" + @event.Success);
            public void RaiseInitialized() => Calls.Add("Initialized");
            public void RaiseProjectOperationProgressEvent(ProjectOperationProgressEvent @event) { }
            public void RaiseOperationProgressEvent(OperationProgressEvent @event) { }
            public void RaiseProjectOperationChangedEvent(ProjectOperationChangedEvent @event) { }
            public void RaiseProjectOperationsDeletedEvent(ProjectOperationsDeletedEvent @event) { }
            public void RaiseInstalledProjectChanged(string id) { }
            public void RaiseProjectInstanceChanged(object instance) { }
            public void RaiseProjectInstanceChanged(string projectCollectionId, InstanceType projectCollectionType, ProjectInstance instance) { }
            public void RaiseProjectUninstalled(string projectCollectionId, InstanceType projectCollectionType, ProjectInstance projectInstance) { }
            public void RaiseGamesScanProgress(string currentVolumeLabel, int currentVolumeIndex, int totalVolumeCount, int progress, string rootFolder, string currentFolder) { }
            public void RaiseGamesScanCompleted(bool isComprehensive, bool canceled) { }
            public void RaiseModpackDetected(string modpackId) { }
            public void RaiseModpackChanged(string modpackId) { }
            public void RaiseModpackLaunched(string modpackId) { }
            public void RaiseModpackInstalled(int gameId, string operationId, string modpackId, int? projectId, int? fileId, string name, string thumbnailUrl) { }
            public void RaiseModpackInstallationFailed(string errorMessage, int? projectId, string errorReason, string instanceId) { }
            public void RaiseModpackDeleted(string modpackId, int projectId, string operationId, string reason, string errorMessage) { }
            public void RaiseModpackScreenshotsChanged(string instanceId) { }
            public void RaiseNetworkStatusChanged(bool isInternetAvailable) { }
            public void RaiseProcessOutputReceived(int id, string output, bool isError) { }
            public void RaiseProcessExited(int id, int? exitCode, bool terminatedByApp) { }
            public void RaiseExportModpackCompleted(bool success, string errorMessage, string exportedFilePath) { }
            public void RaiseGamePrerequisitesInstallCompleted(int gameId) { }
        }
    }
}
