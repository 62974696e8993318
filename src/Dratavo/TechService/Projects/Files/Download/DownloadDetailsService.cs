/*
 * Forwards download-detail requests for a mod file unchanged to the addon service client and
 * returns the client's task.
 */
using System.Threading.Tasks;
using Dratavo.Server.Communication;
using Dratavo.Domain.Projects.Files.Download;

namespace Dratavo.TechService.Projects.Files.Download
{
    internal class DownloadDetailsService : IDownloadDetailsService
    {
        private readonly IAddonServiceClient _addonServiceClient;

        public DownloadDetailsService(IAddonServiceClient addonServiceClient)
        {
            _addonServiceClient = addonServiceClient;
        }

        /// <summary>
        /// updateFromFileId is passed through as is, including null, and failures surface through
        /// the client's task.
        /// </summary>
        public Task<DownloadDetails[]> GetAsync(int modId, int fileId, int? updateFromFileId)
        {
            return _addonServiceClient.GetDownloadDetailsAsync(modId, fileId, updateFromFileId);
        }
    }
}
