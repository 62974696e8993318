/*
 * Drives ProjectEnableService through a fake per-game enabler that records each switch and sets
 * the instance's flag. The tests check that enabling a project also enables its disabled required
 * dependencies but not its optional ones. They also check that disabling a project disables the
 * projects that require it, and that a failing switch is turned back before the exception is
 * rethrown.
 */
using System;
using System.Collections.Generic;
using Dratavo.Domain.Games;
using Dratavo.Domain.Modpacks.Projects;
using Dratavo.Domain.Projects;
using Dratavo.Domain.Projects.Files;
using Dratavo.Domain.Services.Projects.Enabler;
using Dratavo.Tests.Services;
using Xunit;
using static Dratavo.Tests.Domain.DomainFixtures;

namespace Dratavo.Tests.Domain
{
    public class ProjectEnableTests
    {
        private static readonly DateTime Date = new DateTime(2024, 1, 1, 0, 0, 0, DateTimeKind.Utc);
        /// <summary>
        /// Shared by Service() and the assertions, so the FailOn set by a test and the calls made
        /// both live on the enabler the service uses.
        /// </summary>
        private readonly FolderEnabler _gameEnabler = new FolderEnabler();

        private ProjectEnableService Service() =>
            new ProjectEnableService(new RecordingLogger(), null, new ProjectEnabler(new IConcreteProjectEnabler[] { _gameEnabler }));

        private static ProjectInstance Mod(int id, bool enabled, params ModFileDependency[] dependencies)
        {
            var file = File(id, Date, dependencies: dependencies);
            var instance = Installed(Project(id, (int)GameId.Minecraft, file), file);
            instance.SetIsEnabled(enabled);
            return instance;
        }

        [Fact]
        public void EnablingAProjectEnablesTheDisabledProjectsItRequiresOnly()
        {
            var library = Mod(2, false);
            var optional = Mod(3, false);
            // Mod 1 requires mod 2 and optionally uses mod 3; all start disabled.
            var mod = Mod(1, false, new ModFileDependency(2, ProjectFileRelationType.RequiredDependency), new ModFileDependency(3, ProjectFileRelationType.OptionalDependency));

            // The target sits in the list of all instances next to its dependencies.
            Service().ChangeProjectActiveState(GameId.Minecraft, "pack", mod, new IProjectInstance[] { mod, library, optional }, true, "/mods");

            Assert.True(mod.GetIsEnabled());
            Assert.True(library.GetIsEnabled());
            Assert.False(optional.GetIsEnabled());
        }

        [Fact]
        public void DisablingAProjectDisablesTheProjectsThatRequireIt()
        {
            var library = Mod(2, true);
            var dependent = Mod(1, true, new ModFileDependency(2, ProjectFileRelationType.RequiredDependency));
            var other = Mod(3, true);

            // Mod 1 requires the library and must follow it; unrelated mod 3 stays enabled.
            Service().ChangeProjectActiveState(GameId.Minecraft, "pack", library, new IProjectInstance[] { dependent, library, other }, false, "/mods");

            Assert.False(library.GetIsEnabled());
            Assert.False(dependent.GetIsEnabled());
            Assert.True(other.GetIsEnabled());
        }

        [Fact]
        public void AFailedSwitchIsTurnedBackAndRethrown()
        {
            var mod = Mod(1, false);
            // The fake throws on enabling mod 1, after recording the attempt.
            _gameEnabler.FailOn = (1, true);

            Assert.Throws<InvalidOperationException>(() =>
                Service().ChangeProjectActiveState(GameId.Minecraft, "pack", mod, new IProjectInstance[] { mod }, true, "/mods"));
            // An attempted enable followed by a disable of the same project leaves it disabled.
            Assert.Equal(new[] { "1:True", "1:False" }, _gameEnabler.Calls);
            Assert.False(mod.GetIsEnabled());
        }

        private class FolderEnabler : IConcreteProjectEnabler
        {
            public readonly List<string> Calls = new List<string>();
            /// <summary>
            /// The (ModID, enable) pair that throws instead of switching; null never equals a pair,
            /// so nothing fails by default.
            /// </summary>
            public (int, bool)? FailOn;
            public GameId GameId => GameId.Minecraft;

            public void ChangeProjectActiveState(IProjectInstance project, bool enable, string modpackId, string modsDirectory)
            {
                Calls.Add(project.ModID + ":" + enable);
                // The attempt is recorded before the check, so failures show up in Calls, while
                // the flag is set only on success.
                if (FailOn == (project.ModID, enable))
                {
                    throw new InvalidOperationException("locked");
                }

                ((ProjectInstance)project).SetIsEnabled(enable);
            }
        }
    }
}
