/*
 * Provides abstract bases for Minecraft modpack install tasks. The outer base holds a shared
 * logger and an optional profile-name override. The hosted variant checks the addon and file ids
 * when it is built. It then looks up the matching project file through the injected repository,
 * updating the task status and logging the result. Subclasses call GetAddOnfile to obtain the
 * file.
 */
using System;
using Dratavo.FenlaLia.Localization;
using Dratavo.Domain.Operation;
using Dratavo.Domain.Projects.Files;
using Dratavo.Logging;
using Dratavo.Radium.InstallManagement;
using Dratavo.Radium.Mods;
using Dratavo.Domain.Projects;

namespace Dratavo.Games.Minecraft.InstallTasks
{
    public abstract class BaseModpackInstallTask : BaseInstallTask
    {
        protected string _profileNameOverride;
        protected static readonly LogCategory Logger = new LogCategory("Minecraft Install Flow");
        
        /// <summary>
        /// Passes the default progress report type, so subclasses cannot choose one.
        /// </summary>
        protected BaseModpackInstallTask(IInstallTask installTask, string operationId = null) : base(installTask, operationId, default(ProgressReportType))
        {
        }
    }

    public abstract class HostedModpackInstallTask : BaseModpackInstallTask
    {
        private readonly IProjectRepository _projectRepository;
        protected readonly int AddonId;
        protected readonly int FileId;
        
        /// <summary>
        /// Hosted tasks pass no wrapped install task to the base.
        /// </summary>
        protected HostedModpackInstallTask(IProjectRepository projectRepository, int addonId, int fileId, string operationId = null) : base(null, operationId)
        {
            // Zero or negative ids are rejected before any lookup can use them.
            if (addonId <= 0)
            {
                throw new ArgumentNullException(nameof(addonId));
            }
            if (fileId <= 0)
            {
                throw new ArgumentNullException(nameof(fileId));
            }
            _projectRepository = projectRepository;
            AddonId = addonId;
            FileId = fileId;
        }

        protected ProjectFile GetAddOnfile()
        {
            SetStatus(Dratavo_Radium_Localization_L.Minecraft_InstallTask_Step_GetModpackFromService, "Getting modpack...");

            var file = _projectRepository.GetAddonFileById(AddonId, FileId, false);
            // A missing file raises an exception, so callers never receive null.
            if (file == null)
            {
                throw new Exception($"ModpackInstallTask - Unable to get file: AddonId: {AddonId}, FileID: {FileId}");
            }
            Logger.Info("Installing file - FileId: " + file.Id + ", FileName: " + file.FileName + ", DownloadURL: " + file.DownloadUrl);
            return file;
        }
    }
}
