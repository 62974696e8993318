/*
 * Downloads a project file onto the path where the matching mod is installed in a game instance.
 * The destination is resolved first from the instance repository. Download details for the mod and
 * file are then fetched, and the first entry with a usable URL is downloaded. Each of these
 * outcomes gives a successful callback whose boolean data tells whether the download completed: no
 * destination, no URL, a failed download or a finished one.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using FenlaLia.Contract;
using Dratavo.Domain.IO;
using Dratavo.Domain.Projects.Files.Download;
using Dratavo.Logging;
using Dratavo.Plugin.API.Requests.Modpack;
using Dratavo.Plugin.App.Services;
using Dratavo.Plugin.Request;
using Dratavo.Radium.Games.Instance;
using Dratavo.Radium.Settings.System;

namespace Dratavo.Plugin.API.Handlers.Modpack
{
    internal class DownloadProjectFileRequestHandler : AsyncApiRequestHandlerBase<DownloadProjectFileRequest>
    {
        private readonly ILogger _logger;
        private readonly IGameInstanceRepository _gameInstanceRepository;
        private readonly IDownloadDetailsService _downloadDetailsService;
        private readonly IFileDownloadService _fileDownloadService;

        public DownloadProjectFileRequestHandler(IExclusiveRequestExecutor requestExecutor, IInitializationService initializationService, ILogger logger, IGameInstanceRepository gameInstanceRepository, IDownloadDetailsService downloadDetailsService, IFileDownloadService fileDownloadService)
            : base(requestExecutor, initializationService, true)
        {
            _logger = logger;
            _gameInstanceRepository = gameInstanceRepository;
            _downloadDetailsService = downloadDetailsService;
            _fileDownloadService = fileDownloadService;
        }

        protected override async Task HandleRequest(DownloadProjectFileRequest request, CancellationToken cancellationToken)
        {
            string destination = this.ResolveDestination(request.InstanceId, request.ModId);
            if (destination == null)
            {
                // The callback itself stays successful, and data=false tells the caller that no
                // destination could be determined, so nothing is fetched.
                request.Callback(new CallbackResult<bool>(true) { data = false });
                return;
            }

            var details = await _downloadDetailsService.GetAsync(request.ModId, request.FileId, null);
            // Entries with a null or empty DownloadUrl are skipped. A null details collection also
            // leaves downloadDetails null.
            var downloadDetails = details?.FirstOrDefault(d => !string.IsNullOrEmpty(d.DownloadUrl));
            if (downloadDetails == null)
            {
                request.Callback(new CallbackResult<bool>(true) { data = false });
                return;
            }

            var uri = new Uri(downloadDetails.DownloadUrl);
            try
            {
                await _fileDownloadService.DownloadAsync(uri, destination, null, CfCore.AkHeaders(), 1, 2);
                request.Callback(new CallbackResult<bool>(true) { data = true });
            }
            catch (Exception ex)
            {
                // Download errors are logged and reported as data=false instead of propagating. A
                // malformed URL throws from the Uri constructor above, which sits outside this try
                // block.
                _logger.Error(ex);
                request.Callback(new CallbackResult<bool>(true) { data = false });
            }
        }

        /// <summary>
        /// An existing InstalledFilePath is used as the destination when there is one. Otherwise
        /// the install directory for the addon's category section is joined with the installed
        /// file's name; for example, directory mods and file x.jar give mods plus the platform
        /// separator plus x.jar. The method returns null when the instance, the installed mod, the
        /// directory or the file name is missing.
        /// </summary>
        private string ResolveDestination(string instanceId, int modId)
        {
            var instance = _gameInstanceRepository.Get(instanceId);
            if (instance == null)
            {
                return null;
            }

            var addon = instance.GetInstalledModByModID(modId);
            if (addon == null)
            {
                return null;
            }

            if (addon.InstalledFilePath != null)
            {
                return addon.InstalledFilePath;
            }

            var categorySection = addon.CategorySection;
            var dir = categorySection != null ? instance.GetAddonInstallPath(categorySection) : null;
            var fileName = addon.InstalledFile?.FileName;
            if (dir == null || fileName == null)
            {
                return null;
            }

            return Path.Combine(dir.FullName, fileName);
        }
    }
}
