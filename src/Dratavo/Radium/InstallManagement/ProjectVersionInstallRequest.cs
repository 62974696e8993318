/*
 * Gathers every input for installing one file of a project into a game instance into a single
 * object whose values are fixed once built. The constructor assigns each argument straight to a
 * get-only property, with no checks or conversions, so whatever the caller passes, including null,
 * is what later readers see.
 */
using System;
using System.Collections.Generic;

using Dratavo.Domain.Games;
using Dratavo.Domain.Projects.Files;
using Dratavo.Domain.Operation;

using static System.FormattableString;

namespace Dratavo.Radium.InstallManagement
{
    /// <summary>
    /// Immutable description of one project file install; most options default so callers set only
    /// what differs.
    /// </summary>
    public class ProjectVersionInstallRequest
    {
        /// <summary>
        /// Only the instance ID, project and file are required. Left out, the rest default to:
        /// install dependencies, reset the token when done, not disabled, not locked, default
        /// source, and null for the rest.
        /// </summary>
        public ProjectVersionInstallRequest(
            Guid gameInstanceID,
            ProjectAdapter project, ProjectFile projectFile,
            System.IO.DirectoryInfo installPath = null, bool resetTokenWhenDone = true, int? parentModpackProjectId = null, bool installDependencies = true,
            ProgressReportType? reportsStatus = null, bool installDisabled = false, InstallSource installSource = InstallSource.Default,
            LocalFileSpecification localFileSpecification = null, ISet<int> installedDependencies = null, bool isLocked = false)
        {
            GameInstanceID = gameInstanceID;
            Project = project;
            ProjectFile = projectFile;
            InstallPath = installPath;
            ResetTokenWhenDone = resetTokenWhenDone;
            ParentModpackProjectId = parentModpackProjectId;
            InstallDependencies = installDependencies;
            ReportsStatus = reportsStatus;
            InstallDisabled = installDisabled;
            InstallSource = installSource;
            LocalFileSpecification = localFileSpecification;
            // Null unless the caller passes a set; for example, IDs of dependencies already
            // handled, so a dependency chain does not install the same project twice.
            InstalledDependencies = installedDependencies;
            IsLocked = isLocked;
        }

        public Guid GameInstanceID { get; }
        public ProjectAdapter Project { get; }
        public ProjectFile ProjectFile { get; }
        public System.IO.DirectoryInfo InstallPath { get; }
        public bool ResetTokenWhenDone { get; }
        public int? ParentModpackProjectId { get; }
        public bool InstallDependencies { get; }
        public ProgressReportType? ReportsStatus { get; }
        public bool InstallDisabled { get; }
        public InstallSource InstallSource { get; }
        public LocalFileSpecification LocalFileSpecification { get; }
        /// <summary>
        /// The set is kept by reference, not copied, so later changes to it by the caller or by
        /// readers of this request show up on both sides.
        /// </summary>
        public ISet<int> InstalledDependencies { get; }
        public bool IsLocked { get; }
    }
}
