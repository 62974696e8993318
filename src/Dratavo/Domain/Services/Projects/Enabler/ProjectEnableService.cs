/*
 * Switches a project on or off through an IProjectEnabler and carries the change along dependency
 * links among the installed mods. Enabling a project also enables the disabled installed mods it
 * lists as required dependencies. Disabling a project also disables the enabled mods that list it
 * as a required dependency. Each nested change runs through the same recursive method, one level
 * deeper each time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dratavo.Logging;
using Dratavo.Domain.Projects;
using Dratavo.Domain.Projects.Enabler;
using Dratavo.Domain.Projects.Files;
using Dratavo.Domain.Games;
using Dratavo.Domain.Events;

namespace Dratavo.Domain.Services.Projects.Enabler
{
    public interface IProjectEnabler
    {
        void ChangeProjectActiveState(GameId gameId, IProjectInstance project, bool enable, string modpackId, string modsDirectory);
    }

    public class ProjectEnableService : IProjectEnablerService
    {
        readonly ILogger _logger;
        readonly IProjectEnabler _projectEnabler;
        readonly IEventBusService _eventBusService;

        public ProjectEnableService(ILogger logger, IEventBusService eventBusService, IProjectEnabler projectEnabler)
        {
            _logger = logger;
            _projectEnabler = projectEnabler;
            _eventBusService = eventBusService;
        }

        public void ChangeProjectActiveState(GameId gameId, string modpackId, IProjectInstance projectInstance, IProjectInstance[] installMods,
            bool enable, string modsDirectory)
        {
            ChangeActiveState(gameId, modpackId, projectInstance, installMods, enable, modsDirectory);
        }

        private void ChangeActiveState(GameId gameId, string modpackId, IProjectInstance project, IProjectInstance[] installMods,
            bool enable, string modsDirectory, int stackCount = 0)
        {
            // Each nested call passes stackCount + 1, so a chain reaching depth 101 throws instead
            // of recursing without end.
            if (stackCount > 100)
                throw new Exception("Maximum recursion depth exceeded in change project active state");
            // A project already in the requested state is left alone, and no propagation starts
            // from it.
            if (project.GetIsEnabled() == enable)
                return;

            try
            {
                _projectEnabler.ChangeProjectActiveState(gameId, project, enable, modpackId, modsDirectory);
            }
            catch (Exception ex)
            {
                // If the change fails, the opposite state is applied to undo it, and the exception
                // is passed on. Dependents are never visited in that case.
                bool reverse = !enable;
                _projectEnabler.ChangeProjectActiveState(gameId, project, reverse, modpackId, modsDirectory);
                throw ex;
            }

            EnableDependentProjects(gameId, modpackId, project, installMods, enable, modsDirectory, stackCount);
        }

        private void EnableDependentProjects(GameId gameId, string modpackId, IProjectInstance project, IProjectInstance[] installMods, bool enable, string modsDirectory, int stackCount)
        {
            if (project.InstalledFile.Dependencies == null) return;

            // Only RequiredDependency relations count, so optional or other relation types never
            // trigger enabling.
            var requiredAddonIds = new HashSet<int>(project.InstalledFile.Dependencies
                .Where(d => d.Type == ProjectFileRelationType.RequiredDependency)
                .Select(d => d.AddonId));

            foreach (IProjectInstance modToConsiderEnabling in installMods)
            {
                // Skipping the project itself stops it from being toggled through its own
                // dependency list.
                if (modToConsiderEnabling.ModID == project.ModID)
                    continue;

                // Example: enabling a project whose file requires addon 5 while the installed mod
                // with ModID 5 is disabled enables that mod recursively.
                if (enable && !modToConsiderEnabling.GetIsEnabled() && requiredAddonIds.Contains(modToConsiderEnabling.ModID))
                {
                    ChangeActiveState(gameId, modpackId, modToConsiderEnabling, installMods, enable, modsDirectory, stackCount + 1);
                }
                else if (!enable && modToConsiderEnabling.GetIsEnabled()
                    && modToConsiderEnabling.InstalledFile.Dependencies?.Any(d => d.AddonId == project.ModID && d.Type == ProjectFileRelationType.RequiredDependency) == true)
                {
                    // Mods with null Dependencies fail the == true test and stay enabled.
                    ChangeActiveState(gameId, modpackId, modToConsiderEnabling, installMods, enable, modsDirectory, stackCount + 1);
                }
            }
        }
    }
}
