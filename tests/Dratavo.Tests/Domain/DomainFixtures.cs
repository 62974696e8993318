/*
 * Builds minimal domain objects for the domain tests: a mod file, a project with its latest files,
 * and an installed instance of a project.
 */
using System;
using System.Collections.Generic;
using Dratavo.Domain.Projects;
using Dratavo.Domain.Projects.Files;

namespace Dratavo.Tests.Domain
{
    internal static class DomainFixtures
    {
        /// <summary>
        /// The fingerprint serves as both the file's fingerprint and its single module's, so two
        /// files differ in modules only when their fingerprints differ. Names follow the id; for
        /// example, id 1 gives file1.zip.
        /// </summary>
        public static ProjectFile File(int id, DateTime date, bool alternate = false, long fingerprint = 1, params ModFileDependency[] dependencies) =>
            ProjectFile.CreateModFile(id, "file" + id + ".zip", date, 10, ProjectFileReleaseType.Release, ProjectFileStatus.Approved,
                null, alternate, 0, 0, new List<ModFileDependency>(dependencies), new List<ModFileModule> { new ModFileModule("mod", fingerprint, false) },
                fingerprint, new List<string>(), null, null, true, ProjectRestrictProjectFileAccess.None, ProjectStatus.Approved, 0, true, null);

        public static Project Project(int id, int gameId, params ProjectFile[] latestFiles) => new Project
        {
            Id = id,
            GameId = gameId,
            Name = "project" + id,
            Authors = new List<ProjectAuthor>(),
            Categories = new List<ProjectCategory>(),
            LatestFiles = new List<ProjectFile>(latestFiles),
        };

        /// <summary>
        /// Passes /mods and a per-project path, for example /mods/10 for project 10.
        /// </summary>
        public static ProjectInstance Installed(Project project, ProjectFile installed) =>
            new ProjectInstance(project, installed, "/mods", "/mods/" + project.Id);
    }
}
