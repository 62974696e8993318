/*
 * Queues modpack install and update tasks on the addon install task manager. InstallModpack has
 * the factory build an install task and enqueues it. If either step throws, it publishes a
 * ModpackInstallationFailedEvent instead of rethrowing. UpdateModpack loads the stored instance,
 * then either installs the same project again as a new install or enqueues an update task for that
 * instance.
 */
using System;
using Dratavo.Common.Extensions;
using Dratavo.Domain.Events;
using Dratavo.Domain.Events.Modpacks;
using Dratavo.Domain.Modpacks;
using Dratavo.Radium.InstallManagement;
using Dratavo.Radium.Modpacks.InstallTasks;
using Dratavo.Radium.Utilities;

namespace Dratavo.Radium.Modpacks.Install
{
    internal class ModpacksInstallService : IModpacksInstallService
    {
        private readonly IModpackTaskFactory _modpackInstallTaskFactory;
        private readonly IModpackInstanceRepository _modpackInstanceRepository;
        private readonly IEventBusService _eventBusService;
        private readonly InstallTaskManager _installTaskManager;

        public ModpacksInstallService(
            IModpackTaskFactory modpackInstallTaskFactory,
            IModpackInstanceRepository modpackInstanceRepository,
            IInstallTaskManagerProvider installTaskManagerProvider,
            IEventBusService eventBusService)
        {
            _modpackInstallTaskFactory = modpackInstallTaskFactory;
            _modpackInstanceRepository = modpackInstanceRepository;
            // Only the addon task manager is kept from the provider, so installs and updates go to
            // the same queue.
            _installTaskManager = installTaskManagerProvider.AddonInstallTaskManager;
            _eventBusService = eventBusService;
        }

        public void InstallModpack(int projectId, int fileId, string operationId)
        {
            try
            {
                var installTask = _modpackInstallTaskFactory
                    .CreateInstallModpackTask(projectId, fileId, operationId);
                _installTaskManager.Enqueue(installTask);
            }
            catch (Exception failureException)
            {
                // The default code is "Unknown" with the outer message. When
                // GetFirstExceptionOfType finds a ReasonException, its Reason and message are used
                // instead.
                var code = ModpackInstallCode.Unknown.ToString();
                var reasonException = failureException.GetFirstExceptionOfType<ReasonException>();
                var message = failureException.Message;
                
                if (reasonException != null)
                {
                    code = (reasonException as ReasonException).Reason;
                    message = reasonException.Message;
                }

                _eventBusService.Publish(new ModpackInstallationFailedEvent(message, projectId, code));
            }
        }

        public void UpdateModpack(string modpackId, int fileId, bool asNewInstance)
        {
            // This lookup sits outside any try/catch, so its exceptions reach the caller rather
            // than becoming a failure event.
            var modpackInstance = _modpackInstanceRepository.GetModpack(modpackId);

            if (asNewInstance)
            {
                // A new instance goes through InstallModpack with a null operation id, so failures
                // there are published as events.
                InstallModpack(modpackInstance.ProjectId, fileId, null);
                return;
            }

            UpdateModpackAsync(modpackInstance, fileId);
        }

        private void UpdateModpackAsync(ModpackInstance modpackInstance, int fileId)
        {
            // Unlike InstallModpack, errors from the factory or Enqueue here propagate to the
            // caller. The method only enqueues and returns.
            var installTask = _modpackInstallTaskFactory.CreateUpdateModpackTask(modpackInstance, fileId);
            _installTaskManager.Enqueue(installTask);
        }
    }
}
