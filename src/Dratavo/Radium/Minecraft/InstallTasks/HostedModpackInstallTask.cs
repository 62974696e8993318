using Dratavo.AddonService.DataModels.Client;
using Dratavo.FenlaLia.Localization;
using Dratavo.Radium.Addons.ServiceClient;
using System;

namespace Dratavo.Radium.Minecraft.InstallTasks
{
    /// <summary>
    /// Base task for installing hosted modpacks
    /// </summary>
    public abstract class HostedModpackInstallTask : BaseModpackInstallTask
    {
        /// <summary>
        /// Both ids are validated as positive in the constructor.
        /// </summary>
        protected readonly int FileId;
        protected readonly int AddonId;

        /// <summary>
        /// Constructs a new instance of the hosted modpack install task.
        /// </summary>
        /// <param name="addonId">Id of the addon the modpack is for</param>
        /// <param name="fileId">Id of the addon file to download</param>
        protected HostedModpackInstallTask(int addonId, int fileId)
            : base(null)
        {
            // Zero and negative ids are rejected with ArgumentNullException, not
            // ArgumentOutOfRangeException.
            if (addonId <= 0)
            {
                throw new ArgumentNullException(nameof(addonId));
            }
            if (fileId <= 0)
            {
                throw new ArgumentNullException(nameof(fileId));
            }

            this.AddonId = addonId;
            this.FileId = fileId;
        }

        /// <summary>
        /// Gets the addon file for the install task
        /// </summary>
        /// <returns>The addon file</returns>
        protected AddonFile GetAddOnfile()
        {
            SetStatus(L.Minecraft_InstallTask_Step_GetModpackFromService, "Getting modpack...");
            // Requests one file by addon id and file id and reads the response synchronously.
            var addonFile = AddonServiceClient.Instance.GetAddonFile(AddOnId: AddonId, AddonFileId: FileId).Response;
            // A null response fails the task with both ids in the message, e.g. "AddonId: 12,
            // FileID: 34".
            if (addonFile == null)
            {
                throw new Exception(string.Format("ModpackInstallTask - Unable to get file: AddonId: {0}, FileID: {1}", AddonId, FileId));
            }

            Logger.Info($"Installing file - FileId: {addonFile.Id}, FileName: {addonFile.FileName}, DownloadURL: {addonFile.DownloadUrl}");
            return addonFile;
        }
    }
}
