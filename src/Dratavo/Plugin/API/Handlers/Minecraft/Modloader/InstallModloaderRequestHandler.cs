/*
 * Installs the mod loader for one instance through the modloader install service and reports the
 * outcome through the request callback. A full disk becomes a failure reply with a
 * not-enough-space reason. Any other exception leaves the method with no callback sent from here.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Versioning;
using System.Threading;
using System.Threading.Tasks;
using FenlaLia.Contract;
using Dratavo.Common.IO;
using Dratavo.Domain.IO;
using Dratavo.Domain.Minecraft.ModLoader;
using Dratavo.Logging;
using Dratavo.Plugin.API.Requests.Minecraft.Modloader;
using Dratavo.Plugin.App.Services;
using Dratavo.Plugin.Request;

namespace Dratavo.Plugin.API.Handlers.Minecraft.Modloader
{
    internal class InstallModloaderRequestHandler : AsyncApiRequestHandlerBase<InstallModloaderRequest>
    {
        private readonly IModloaderInstallService _modloaderInstallService;
        public InstallModloaderRequestHandler(IExclusiveRequestExecutor requestExecutor,
            IInitializationService initializationService,
            IModloaderInstallService modloaderInstallService)
            : base(requestExecutor, initializationService)
        {
            _modloaderInstallService = modloaderInstallService;
        }

        /// <summary>
        /// ExcludeFromCodeCoverage keeps this method out of coverage results. The two
        /// SupportedOSPlatform attributes tell the analyzer it runs on Windows and macOS.
        /// </summary>
        [ExcludeFromCodeCoverage]
        [ExcludeFromPlatform(NativePlatform.Linux, ExclusionReason.NotSupported)]
        [SupportedOSPlatform(OSPlatformNames.Windows)]
        [SupportedOSPlatform(OSPlatformNames.Osx)]
        protected override async Task HandleRequest(InstallModloaderRequest request, CancellationToken cancellationToken)
        {
            try
            {
                await _modloaderInstallService.InstallModloaderAsync(request.InstanceId);
            }
            catch (Exception e) when (e.IsExceptionIsDiskFull())
            {
                // Because of the when filter, only exceptions that IsExceptionIsDiskFull accepts
                // are caught here, and every other exception passes straight through.
                Logger.Error(e, $"Disk full installing modloader for instance: {request.InstanceId}");
                request.Callback(new CallbackResult(false, "Failed to install modloader", FileSystemErrorReason.NotEnoughSpaceOnTheDisk.ToString()));
                // Returning here stops the success callback below from also being sent after the
                // failure reply.
                return;
            }

            request.Callback(new CallbackResult(true, "", ""));
        }
    }
}
