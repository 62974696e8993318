/*
 * Checks ModpackInstance rules for adding, replacing and removing installed projects. It also
 * checks a name sanitizer that hands the name to the concrete sanitizer of the given game, if one
 * is registered.
 */
using System;
using Dratavo.Domain.Games;
using Dratavo.Domain.Modpacks;
using Dratavo.Domain.Projects;
using Xunit;
using static Dratavo.Tests.Domain.DomainFixtures;

namespace Dratavo.Tests.Domain
{
    public class ModpackRulesTests
    {
        private static readonly DateTime Date = new DateTime(2024, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        /// <summary>
        /// Every modpack here shares id, name, version and game; only the starting projects vary.
        /// </summary>
        private static ModpackInstance Modpack(params ProjectInstance[] projects) =>
            new ModpackInstance("pack", "Pack", new ProjectAuthor[0], "1.20.1", null, null, "/packs/pack", GameId.Minecraft, 5, null, projects, true, null);

        [Fact]
        public void AProjectOfAnotherGameIsRejected()
        {
            var modpack = Modpack();

            // A project of another game makes AddOrUpdateProject return null and leaves the list
            // empty.
            Assert.Null(modpack.AddOrUpdateProject(Installed(Project(10, (int)GameId.StardewValley, File(1, Date)), File(1, Date))));
            Assert.Empty(modpack.InstalledProjects);
        }

        [Fact]
        public void UpdatingAProjectKeepsItsInstanceIdAndRemovingItClearsItsFile()
        {
            var first = Installed(Project(10, (int)GameId.Minecraft, File(1, Date)), File(1, Date));
            var modpack = Modpack(first);

            var update = Installed(Project(10, (int)GameId.Minecraft, File(2, Date)), File(2, Date));
            // Project 10 with file 2 replaces the entry for project 10: the new instance is
            // returned, takes the old InstanceID and is the only entry.
            Assert.Same(update, modpack.AddOrUpdateProject(update));
            Assert.Equal(first.InstanceID, update.InstanceID);
            Assert.Same(update, Assert.Single(modpack.InstalledProjects));

            modpack.RemoveInstalledProject(update);
            Assert.Empty(modpack.InstalledProjects);
            // Removal also clears the removed instance's InstalledFile.
            Assert.Null(update.InstalledFile);
        }

        [Fact]
        public void NamesAreSanitizedOnlyForGamesWithASanitizer()
        {
            var sanitizer = new ModpackNameSanitizer(new IConcreteModpackNameSanitizer[] { new Dratavo.Games.Minecraft.Modpack.ModpackNameSanitizer() });

            // Each of the three non-ASCII letters becomes an underscore while the ASCII letters
            // and space stay; the other game has no sanitizer, so its name comes back as given.
            Assert.Equal("Pack ___", sanitizer.Sanitize(GameId.Minecraft, "Pack Пак"));
            Assert.Equal("Pack Пак", sanitizer.Sanitize(GameId.StardewValley, "Pack Пак"));
        }
    }
}
