/*
 * Reacts to changed project metadata by handing each modpack instance whose ProjectId equals the
 * project's Id, together with the project, to the installed project event processor. Unlike the
 * other handlers here, it raises no agent notification itself.
 */
using Dratavo.Domain.Events.Projects;
using Dratavo.Logging;
using Dratavo.Domain.Modpacks;
using MediatR;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Dratavo.Domain.Projects.Processing;

namespace Dratavo.Domain.Events.Handling.Projects
{
    internal class ProjectMetadataChangedEventHandler : INotificationHandler<ProjectMetadataChangedEvent>
    {
        private readonly ILogger _logger;
        private readonly IModpackInstanceRepository _modpackInstanceRepository;
        private readonly IInstalledProjectEventProcessor _installedProjectEventProcessor;

        public ProjectMetadataChangedEventHandler(ILogger logger, IModpackInstanceRepository modpackInstanceRepository, IInstalledProjectEventProcessor installedProjectEventProcessor)
        {
            _logger = logger;
            _modpackInstanceRepository = modpackInstanceRepository;
            _installedProjectEventProcessor = installedProjectEventProcessor;
        }

        public Task Handle(ProjectMetadataChangedEvent notification, CancellationToken cancellationToken)
        {
            var project = notification.Project;
            if (project == null)
            {
                // nameof(notification.Project) evaluates to "Project", which becomes the
                // exception's parameter name.
                throw new ArgumentNullException(nameof(notification.Project));
            }

            _logger.Debug($"Project {project.Name} ({project.Id}) metadata changed");

            // Where is deferred, so the filter runs over GetAll during the loop; with no match,
            // the processor is never called.
            var modpacks = _modpackInstanceRepository.GetAll().Where(x => x.ProjectId == project.Id);
            foreach (var modpack in modpacks)
            {
                // Each matching instance gets its own call, in the order GetAll returns them.
                _installedProjectEventProcessor.ProjectMetadataChanged(modpack, project);
            }

            return Task.CompletedTask;
        }
    }
}
