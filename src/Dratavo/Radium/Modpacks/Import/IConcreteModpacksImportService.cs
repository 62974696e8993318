/*
 * Defines the steps of one modpack import, each taking the shared import task; the string returned
 * by CreateModpackAsync is the instanceId the later steps receive.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Dratavo.Domain.Games;
using Dratavo.Radium.InstallManagement;
using Dratavo.Domain.Projects.Operation;
using Dratavo.Radium.Modpacks.InstallTasks;
using Dratavo.Radium.Modpacks.Models;

namespace Dratavo.Radium.Modpacks.Import
{
    public interface IConcreteModpacksImportService
    {
        GameId GameId { get; }

        InstallTaskManager InstallTaskManager { get; }

        Task<string> CreateModpackAsync(IModpackImportTask task, DirectoryInfo tempFolder, FileInfo sourceZip);

        Task InstallProjectsAsync(IModpackImportTask task, DirectoryInfo tempFolder, IReadOnlyList<string> excludedFiles, string instanceId);

        Task ApplyManifestOverridesAsync(IModpackImportTask task, DirectoryInfo tempFolder, IReadOnlyList<string> excludedFiles, string instanceId);

        Task SaveToDiskAsync(IModpackImportTask task, string instanceId);

        Task PublishCompletionAsync(IModpackImportTask task, DirectoryInfo tempFolder, string instanceId, InstallTaskCompletedEventArgs args);

        Task DeleteOnFailureAsync(IModpackImportTask task, string instanceId);

        /// <summary>
        /// Turns any exception into the failure type that install tasks report.
        /// </summary>
        InstallTaskFailedException ToInstallTaskFailedException(Exception ex);
    }
}
