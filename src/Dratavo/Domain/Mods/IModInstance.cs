/*
 * Common contract for an installed mod. It covers identity (instance, mod and game ids), install
 * location and installed file, targets, tags and status. It also covers operations to delete
 * files, check a file's existence, toggle the enabled state, validate the install and replace the
 * installed file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Dratavo.Domain.Games;
using Dratavo.Domain.Mods.Files;
namespace Dratavo.Domain.Mods
{
    public interface IModInstance
    {
        Guid InstanceID { get; }
        int ModID { get; }
        int GameID { get; }
        bool IsLocal { get; }
        DirectoryInfo FullPath { get; }
        DateTime DateUpdated { get; set; }
        string FileNameOnDisk { get; }
        List<string> InstalledTargets { get; }

        ModFile InstalledFile { get; }
        IEnumerable<ModTags> Tags { get; }

        void DeleteFiles();
        bool IsFileExists(string filePath);

        string InstalledFilePath { get; }
        GameSectionPackageMapPackageType PackageType { get; }

        /// <summary>
        /// If some source of mod is provided.
        /// Use ParentAddon as fallback if not available
        /// </summary>
        Mod ParentAddon { get; }
        InstallSource InstallSource { get; set; }
        ModStatus Status { get; }
        void SetInstanceID(Guid id);
        bool SetStatus(ModStatus value, bool skipAddonInstancesChangedEvent = false);

        /// <summary>
        /// shouldEnable selects the target state: true enables the mod, false disables it.
        /// </summary>
        void ToggleDisabled(bool shouldEnable);

        bool IsValidInstall();
        void SetInstallFile(ModFile addonFile);
    }
}
