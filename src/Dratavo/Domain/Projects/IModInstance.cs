/*
 * Game-specific view of one installed mod: its ids, state flags, file locations, links and
 * installed file. Setters change its status, enabled and locked state, install file and file
 * paths.
 */
using Dratavo.Domain.Games;
using Dratavo.Domain.Modpacks.Export;
using Dratavo.Domain.Projects.Files;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;

namespace Dratavo.Domain.Projects
{
    /// <remarks>
    /// Game Specific
    /// </remarks>
    public interface IModInstance
    {
        Guid InstanceID { get; }
        int ModID { get; }
        int GameID { get; }
        int CategoryClassID { get; }
        bool IsLocal { get; }
        /// <summary>
        /// IsEnabled can read null, while SetIsEnabled accepts only true or false.
        /// </summary>
        bool? IsEnabled { get; }
        bool IsLocked { get; }

        bool AllowModDistribution { get; }
        ExportDisabledReason ExportDisabledReason { get; }

        DirectoryInfo ModFolderDir { get; }

        /// <summary>
        /// DateUpdated and InstallSource are the only settable properties; every other change goes
        /// through a Set method.
        /// </summary>
        DateTime DateUpdated { get; set; }
        String FileNameOnDisk { get; }

        List<string> InstalledTargets { get; }
        ProjectFile InstalledFile { get; }
        string[] FilePaths { get; }
        IEnumerable<ModTags> Tags { get; }

        void DeleteFiles();
        /// <summary>
        /// Takes a path to check, while InstalledFilePath and FilePaths expose the stored paths.
        /// </summary>
        bool IsFileExists( string filePath );
        string InstalledFilePath { get; }
        GameSectionPackageMapPackageType PackageType { get; }
        InstallSource InstallSource { get; set; }
        ModStatus Status { get; }
        String PrimaryAuthor { get; }

        String WebSiteURL { get; }
        String IssuesURL { get; }
        String WikiURL { get; }

        void SetInstanceID( Guid id );
        /// <summary>
        /// Returns a bool; skipAddonInstancesChangedEvent defaults to false.
        /// </summary>
        bool SetStatus( ModStatus value, bool skipAddonInstancesChangedEvent = false );
        bool IsValidInstall();

        void SetInstallFile( ProjectFile addonFile );

        //for modpack imports
        void SetFilePaths( IEnumerable<string> filePaths );

        void SetIsEnabled( bool enabled );
        void SetIsLocked( bool isLocked );
    }
}
