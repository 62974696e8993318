/*
 * Base for modpack install tasks that identify their modpack by a hosted project id and file id,
 * passing null as the first base argument. Subclasses call GetAddOnfile, which posts a status,
 * asks the project repository for that file, throws when nothing comes back, and logs the file's
 * id, name and download address before returning it.
 */
using Dratavo.Domain.Projects;
using Dratavo.Domain.Projects.Files;
using Dratavo.Radium.Modpacks.InstallTasks;
using Dratavo.FenlaLia.Localization;
using System;

namespace Dratavo.Games.Minecraft.InstallTasks
{
    public abstract class HostedModpackInstallTask : BaseModpackInstallTask
    {
        readonly IProjectRepository _projectRepository;

        protected readonly int AddonId;
        protected readonly int FileId;

        protected HostedModpackInstallTask(IProjectRepository projectRepository, int addonId, int fileId, string operationId = null): base(null, operationId)
        {
            // Zero or negative ids throw here, before any field is set, so AddonId and FileId are
            // always positive.
            if (addonId <= 0)
                throw new ArgumentNullException("addonId");
            if (fileId <= 0)
                throw new ArgumentNullException("fileId");

            _projectRepository = projectRepository;
            AddonId = addonId;
            FileId = fileId;
        }

        protected ProjectFile GetAddOnfile()
        {
            SetStatus(Dratavo_Radium_Localization_L.Minecraft_InstallTask_Step_GetModpackFromService, "Getting modpack...");
            ProjectFile file = _projectRepository.GetAddonFileById(AddonId, FileId, false);

            if (file == null)
                throw new Exception(String.Format("ModpackInstallTask - Unable to get file: AddonId: {0}, FileID: {1}", AddonId, FileId));

            Logger.Info("Installing file - FileId: " + file.Id + ", FileName: " + file.FileName + ", DownloadURL: " + file.DownloadUrl);
            return file;
        }
    }
}
