namespace Dratavo.Domain.Modpacks
{
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using Dratavo.Domain.Games;
    using Dratavo.Domain.Projects;
    using Dratavo.Domain.Projects.Files;
    using Dratavo.Logging;

    /// <summary>
    /// An installed modpack instance.
    /// </summary>
    public class ModpackInstance : InstalledProject
    {
        /// <summary>
        /// Gets the unique ID identifying the instance.
        /// This should not be changed.
        /// </summary>
        public override string Id { get; protected set; }

        /// <summary>
        /// Gets the display name for this instance.
        /// This value may be changed by the client.
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        /// Gets the groupId for this instance.
        /// This value may be changed by the client.
        /// </summary>
        public string GroupId { get; private set; }

        /// <summary>
        /// Gets the ordered list of authors assigned to this instance.
        /// </summary>
        public IEnumerable<ProjectAuthor> Authors { get; private set; }

        /// <summary>
        /// Gets the game version to be used when installing this instance.
        /// </summary>
        public string GameVersion { get; private set; }

        /// <summary>
        /// Gets the relative profile image path of the instance.
        /// Example: ./profileImage/img.png
        /// </summary>
        public string ProfileImagePath { get; private set; }

        /// <summary>
        /// Gets a value indicating whether content anagement is allowed.
        /// </summary>
        public bool AllowContentManagement { get; private set; }

        /// <summary>
        /// Gets the last played time of this instance.
        /// </summary>
        public DateTime LastPlayed { get; private set; }

        /// <summary>
        /// Gets the date of instance creation.
        /// </summary>
        public DateTime CreationDate { get; private set; }

        /// <summary>
        /// Gets the number of times this instance has been played.
        /// </summary>
        public int PlayedCount { get; private set; }

        /// <summary>
        /// Gets the game version type id.
        /// </summary>
        public int? GameVersionTypeId { get; private set; }

        /// <summary>
        /// Gets the install directory for this instance.
        /// </summary>
        public string InstallPath { get; private set; }

        /// <summary>
        /// Gets the game id associated with this instance.
        /// </summary>
        public GameId GameId { get; private set; }

        /// <summary>
        /// Gets the project id of the primary project associated with this instance.
        /// </summary>
        public override int ProjectId { get; protected set; }

        /// <summary>
        /// Gets the file id of the primary file installed for this instance.
        /// Optional (otherwise = 0).
        /// </summary>
        [Obsolete("Use InstalledFile instead")]
        public int FileId { get; private set; }

        /// <summary>
        /// Gets the last installed file for this instance.
        /// Optional.
        /// </summary>
        public ProjectFile InstalledFile { get; private set; }

        /// <summary>
        /// Gets the latest available file id of the primary file associated with this instance.
        /// Undefined if not known.
        /// </summary>
        public override int? LatestFileId { get; internal set; }

        /// <summary>
        /// Gets the number of additional associated addons, not counting
        /// the primary project.
        /// </summary>
        public int InstalledAddonCount
        {
            get
            {
                // Counts entries whose key differs from ProjectId, so the primary project is left
                // out if it is present. For example, keys {100, 5, 7} with ProjectId 100 give 2.
                return this.InstalledProjectsByModId.Count(x => x.Key != this.ProjectId);
            }
        }

        /// <summary>
        /// Gets a list of additional associated installed addons.
        /// </summary>
        public ProjectInstance[] InstalledProjects
        {
            get
            {
                // Copies the values into a new array on each call, so changing the returned array
                // does not change the dictionary. The ProjectInstance objects themselves are
                // shared, and their order follows the dictionary, not the order they were added
                // in.
                return this.InstalledProjectsByModId.Values.ToArray();
            }

            private set
            {
                // The dictionary is rebuilt from the array rather than the array being stored.
                this.SetInstalledProjects(value);
            }
        }

        /// <summary>
        /// Gets a value indicating whether or not an update is available.
        /// </summary>
        public bool HasUpdate
        {
            // Compares against the obsolete FileId, which SetFile leaves unchanged when given a
            // null file or id 0. For example, FileId 10 with LatestFileId 12 gives true, while
            // FileId 0 always gives false.
            get
            {
                // If we don't know the latest file then we don't have an update
                if (this.LatestFileId == null)
                {
                    return false;
                }

                // If either the current file id or the latest file id is unknown
                // then we can't tell whether there's an update
                if (this.FileId == 0 || this.LatestFileId == 0)
                {
                    return false;
                }

                // If we know our current file then we can check to see if
                // the latest file id is different
                return this.LatestFileId != this.FileId;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the instance is created by the user.
        /// </summary>
        public bool IsUserCreated => this.ProjectId <= 0;

        /// <summary>
        /// Concurrent dictionary for a lockable synchronized store of all addons
        /// currently associated with the modpack instance.
        /// </summary>
        public ConcurrentDictionary<int, ProjectInstance> InstalledProjectsByModId;

        /// <summary>
        /// Initializes a new instance of the <see cref="ModpackInstance"/> class.
        /// </summary>
        public ModpackInstance(
            string id,
            string name,
            IEnumerable<ProjectAuthor> authors,
            string gameVersion,
            int? gameVersionTypeId,
            string profileImagePath,
            string installPath,
            GameId gameId,
            int projectId,
            ProjectFile installedFile,
            ProjectInstance[] installedProjects,
            bool allowContentManagement,
            string groupId,
            int? latestFileId = null)
        {
            // No argument is null-checked here. A null installedProjects yields an empty
            // dictionary rather than a null one.
            this.Id = id;
            this.Name = name;
            this.Authors = authors;
            this.GameVersion = gameVersion;
            this.GameVersionTypeId = gameVersionTypeId;
            this.ProfileImagePath = profileImagePath;
            this.InstallPath = installPath;
            this.GameId = gameId;
            this.ProjectId = projectId;
            this.InstalledFile = installedFile;
            // FileId mirrors installedFile.Id, or is 0 when no file is given, which HasUpdate
            // treats as unknown.
            this.FileId = installedFile?.Id ?? 0;
            this.GroupId = groupId;
            this.LatestFileId = latestFileId;
            this.AllowContentManagement = allowContentManagement;
            // Goes through the private setter, which creates and fills InstalledProjectsByModId.
            // Members that read the dictionary rely on this assignment having run.
            this.InstalledProjects = installedProjects;
            // Local time at construction. The copy constructor therefore stamps a new
            // CreationDate, resets PlayedCount to 0 and leaves LastPlayed at its default instead
            // of copying them.
            this.CreationDate = DateTime.Now;
            this.PlayedCount = 0;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ModpackInstance"/> class.
        /// </summary>
        public ModpackInstance(ModpackInstance modpackInstance)
            : this(
                modpackInstance.Id,
                modpackInstance.Name,
                modpackInstance.Authors,
                modpackInstance.GameVersion,
                modpackInstance.GameVersionTypeId,
                modpackInstance.ProfileImagePath,
                modpackInstance.InstallPath,
                modpackInstance.GameId,
                modpackInstance.ProjectId,
                modpackInstance.InstalledFile,
                modpackInstance.InstalledProjects,
                modpackInstance.AllowContentManagement,
                modpackInstance.GroupId,
                modpackInstance.LatestFileId)
        {
        }

        /// <summary>
        /// Gets the mods directory for this instance.
        /// </summary>
        public DirectoryInfo ModsDirectory
        {
            get
            {
                try
                {
                    // A null InstallPath makes Path.Combine throw. Any exception is logged as
                    // fatal and rethrown with its original stack.
                    return new DirectoryInfo(Path.Combine(this.InstallPath, ModpackConstants.ModsFolderName));
                }
                catch (Exception ex)
                {
                    Logger.Fatal(ex.Message);
                    throw;
                }
            }
        }

        /// <summary>
        /// Gets the install directory for this instance.
        /// </summary>
        public DirectoryInfo InstallDirectory
        {
            get
            {
                try
                {
                    // DirectoryInfo does not require the folder to exist. It throws only on null
                    // or malformed paths, which are logged and then rethrown.
                    return new DirectoryInfo(this.InstallPath);
                }
                catch (Exception ex)
                {
                    Logger.Fatal(ex.Message);
                    throw;
                }
            }
        }

        /// <summary>
        /// Sets the last played date of this modpack.
        /// </summary>
        /// <param name="date">The value with which to overwrite the `Last Played` property.</param>
        public void SetLastPlayed(DateTime date)
        {
            // default(DateTime) is treated as "no value", so it never overwrites an earlier
            // LastPlayed.
            if (default(DateTime) == date)
            {
                return;
            }

            this.LastPlayed = date;
        }

        /// <summary>
        /// Sets the content play count of this modpack.
        /// </summary>
        /// <param name="count">The value with which to overwrite the `Played Count` property.</param>
        public void SetPlayedCount(int count)
        {
            // No range check is made; any int, including a negative one, is stored.
            this.PlayedCount = count;
        }

        /// <summary>
        /// Adds or updates the specified project instance.
        /// </summary>
        /// <param name="project">The project to add or update.</param>
        /// <returns>The added or updated project if succesful; otherwise, null.</returns>
        public ProjectInstance AddOrUpdateProject(ProjectInstance project)
        {
            // Ensure that the game id matches our target
            if (project.GameId != Convert.ToInt32(this.GameId))
            {
                // Projects for another game are rejected and the dictionary is left unchanged.
                // Callers must handle the null result.
                return null;
            }

            // If we already have data for this project, we should maintain the
            // same instance id across updates since two otherwise identical
            // projects may exist (maybe on different versions) in the installed packs
            if (this.InstalledProjectsByModId.TryGetValue(project.ModID, out ProjectInstance existing))
            {
                // This changes the caller's project object before it is stored, so the passed
                // instance keeps the existing InstanceID afterwards.
                project.SetInstanceID(existing.InstanceID);
            }

            // Add what we can
            ProjectInstance result =
                this.InstalledProjectsByModId.AddOrUpdate(project.ModID, project, (int id, ProjectInstance mod) => project);
            // The update delegate always returns the passed project, so result is that same
            // object.
            return result;
        }

        /// <summary>
        /// Removes a project from the installed modpack.
        /// </summary>
        public void RemoveInstalledProject(ProjectInstance project)
        {
            // Null is ignored rather than thrown on.
            if (project == null)
            {
                return;
            }

            // Remove what we can
            this.InstalledProjectsByModId.TryRemove(project.ModID, out _);
            // Removal is by ModID, so it drops whatever instance is stored under that id. The
            // install file is cleared on the passed project even if nothing was removed.
            project.SetInstallFile(null);
        }

        /// <summary>
        /// Sets the modpack image of the modpack.
        /// </summary>
        /// <param name="modpackImage">The modpack image.</param>
        public void SetModpackImage(string modpackImage)
        {
            // The literal "deleteImage" clears the path instead of being stored as one.
            if (modpackImage == "deleteImage")
            {
                this.ProfileImagePath = null;
                return;
            }

            if (this.ProfileImagePath == modpackImage)
            {
                return;
            }

            this.ProfileImagePath = modpackImage;
        }

        /// <summary>
        /// Sets the name of the modpack.
        /// </summary>
        /// <param name="modpackName">Name of the modpack.</param>
        public void SetModpackName(string modpackName)
        {
            // Only null is ignored; an empty or blank name is still stored.
            if (modpackName == null)
            {
                return;
            }

            this.Name = modpackName;
        }

        /// <summary>
        /// Sets the groupId of the instance
        /// </summary>
        /// <param name="groupId">The groupId of the new sync group.</param>
        public void SetGroupId(string groupId)
        {
            // Null is stored as given, unlike SetModpackName.
            this.GroupId = groupId;
        }

        /// <summary>
        /// Sets the allow content management property.
        /// </summary>
        /// <param name="allowContentManagement">True if modpack content is allowed to be managed through the application, otherwise false.</param>
        public void SetAllowContentManagement(bool allowContentManagement)
        {
            this.AllowContentManagement = allowContentManagement;
        }

        /// <summary>
        /// Sets the file.
        /// </summary>
        /// <param name="file">The file to set.</param>
        public void SetFile(ProjectFile file)
        {
            this.InstalledFile = file;
            // InstalledFile is always replaced, even with null, but FileId changes only for a
            // non-null file with a non-zero id. The two can therefore disagree afterwards.
            if (file != null && file.Id != 0)
            {
                this.FileId = file.Id;
            }
        }

        /// <summary>
        /// Merges only usable values. A blank name, null authors or a missing default attachment
        /// leave the current values in place.
        /// </summary>
        internal override void SetProject(Project project)
        {
            if (project == null)
            {
                return;
            }

            if (!string.IsNullOrWhiteSpace(project.Name))
            {
                this.Name = project.Name;
            }

            if (project.Authors != null)
            {
                this.Authors = project.Authors;
            }

            if (project.DefaultAttachment != null)
            {
                // Goes through SetModpackImage, so a null thumbnail URL clears ProfileImagePath.
                this.SetModpackImage(project.DefaultAttachment.ThumbnailUrl);
            }
        }

        private void SetInstalledProjects(ProjectInstance[] installedProjects)
        {
            // Start by resetting
            if (installedProjects == null)
            {
                // Null replaces the store with a new empty dictionary. Code holding the old
                // dictionary no longer sees this instance's changes.
                this.InstalledProjectsByModId = new ConcurrentDictionary<int, ProjectInstance>();
                return;
            }

            // Make sure the backing store exists
            if (this.InstalledProjectsByModId == null)
            {
                // Null on the first call from the constructor. Later calls clear and refill the
                // existing dictionary in place.
                this.InstalledProjectsByModId = new ConcurrentDictionary<int, ProjectInstance>();
            }

            // Clearing and refilling are separate steps, so concurrent readers can see an empty or
            // partly filled set in between.
            this.InstalledProjectsByModId.Clear();
            foreach (ProjectInstance project in installedProjects)
            {
                // With duplicate ModIDs in the input, the later entry wins; two entries with ModID
                // 5 leave only the second. A null element throws on project.ModID.
                this.InstalledProjectsByModId.AddOrUpdate(project.ModID, project, (int id, ProjectInstance instance) => project);
            }
        }
    }
}
