/*
 * Exposes each step of a Minecraft launch as its own request handler. All of these handlers share
 * the abstract base below, which holds the injected Minecraft app service. All but the autorun
 * check decode the request's Args string with the matching args type's FromJson, pass the decoded
 * fields to one app-service method and then answer through the request callback. The handlers keep
 * no state of their own, so the caller sets the order of the steps. The validate, report and
 * complete handlers each forward an InstanceId together with an OperationId.
 */
using System.Runtime.Versioning;
using System.Threading;
using System.Threading.Tasks;
using Dratavo.AppService.Minecraft;
using FenlaLia.Contract;
using FenlaLia.Contract.Minecraft;
using Dratavo.Plugin.API.Requests.Minecraft.Launch;
using Dratavo.Plugin.App.Services;
using Dratavo.Plugin.Request;

namespace Dratavo.Plugin.API.Handlers.Minecraft.Launch
{
    /// <summary>
    /// Abstract base that only stores the app service. Its constraint limits it to request types
    /// that derive from McLaunchSeamRequest, and each subclass supplies its own HandleRequest.
    /// </summary>
    internal abstract class McLaunchSeamRequestHandler<TRequest> : AsyncApiRequestHandlerBase<TRequest>
        where TRequest : McLaunchSeamRequest
    {
        /// <summary>
        /// Protected so that every subclass calls the same injected service. It is set once in the
        /// constructor and, being readonly, is never reassigned.
        /// </summary>
        protected readonly IMinecraftAppService _minecraftAppService;

        protected McLaunchSeamRequestHandler(IExclusiveRequestExecutor requestExecutor,
            IInitializationService initializationService,
            IMinecraftAppService minecraftAppService)
            : base(requestExecutor, initializationService)
        {
            _minecraftAppService = minecraftAppService;
        }
    }

    /// <summary>
    /// Reads the launch layout for an instance and returns it as the callback payload.
    /// </summary>
    internal class McLaunchGetLayoutRequestHandler : McLaunchSeamRequestHandler<McLaunchGetLayoutRequest>
    {
        public McLaunchGetLayoutRequestHandler(IExclusiveRequestExecutor requestExecutor, IInitializationService initializationService, IMinecraftAppService minecraftAppService) : base(requestExecutor, initializationService, minecraftAppService) { }
        /// <summary>
        /// Uses the single-argument CallbackResult constructor to carry the layout, not the
        /// true-plus-two-empty-strings form, and forwards AfterValidation exactly as decoded.
        /// </summary>
        protected override Task HandleRequest(McLaunchGetLayoutRequest request, CancellationToken cancellationToken)
        {
            var args = McLaunchInstanceArgs.FromJson(request.Args);
            request.Callback(new CallbackResult<McLaunchLayout>(_minecraftAppService.GetLaunchLayout(args.InstanceId, args.AfterValidation)));
            return Task.CompletedTask;
        }
    }

    internal class McLaunchValidateVersionRequestHandler : McLaunchSeamRequestHandler<McLaunchValidateVersionRequest>
    {
        public McLaunchValidateVersionRequestHandler(IExclusiveRequestExecutor requestExecutor, IInitializationService initializationService, IMinecraftAppService minecraftAppService) : base(requestExecutor, initializationService, minecraftAppService) { }
        [SupportedOSPlatform(OSPlatformNames.Windows)]
        protected override async Task HandleRequest(McLaunchValidateVersionRequest request, CancellationToken cancellationToken)
        {
            var args = McLaunchValidateVersionArgs.FromJson(request.Args);
            await _minecraftAppService.ValidateLaunchVersionAsync(args.InstanceId, args.OperationId);
            request.Callback(new CallbackResult(true, "", ""));
        }
    }

    internal class McApplyForgeHotfixRequestHandler : McLaunchSeamRequestHandler<McApplyForgeHotfixRequest>
    {
        public McApplyForgeHotfixRequestHandler(IExclusiveRequestExecutor requestExecutor, IInitializationService initializationService, IMinecraftAppService minecraftAppService) : base(requestExecutor, initializationService, minecraftAppService) { }
        [SupportedOSPlatform(OSPlatformNames.Windows)]
        protected override async Task HandleRequest(McApplyForgeHotfixRequest request, CancellationToken cancellationToken)
        {
            var args = McApplyForgeHotfixArgs.FromJson(request.Args);
            await _minecraftAppService.ApplyForgeHotfixAsync(args.Build);
            request.Callback(new CallbackResult(true, "", ""));
        }
    }

    internal class McWriteVersionJsonFieldsRequestHandler : McLaunchSeamRequestHandler<McWriteVersionJsonFieldsRequest>
    {
        public McWriteVersionJsonFieldsRequestHandler(IExclusiveRequestExecutor requestExecutor, IInitializationService initializationService, IMinecraftAppService minecraftAppService) : base(requestExecutor, initializationService, minecraftAppService) { }
        [SupportedOSPlatform(OSPlatformNames.Windows)]
        protected override Task HandleRequest(McWriteVersionJsonFieldsRequest request, CancellationToken cancellationToken)
        {
            var args = McWriteVersionJsonFieldsArgs.FromJson(request.Args);
            _minecraftAppService.WriteVersionJsonFields(args.Path, args.Fields);
            request.Callback(new CallbackResult(true, "", ""));
            return Task.CompletedTask;
        }
    }

    internal class McInjectJarArchiveRequestHandler : McLaunchSeamRequestHandler<McInjectJarArchiveRequest>
    {
        public McInjectJarArchiveRequestHandler(IExclusiveRequestExecutor requestExecutor, IInitializationService initializationService, IMinecraftAppService minecraftAppService) : base(requestExecutor, initializationService, minecraftAppService) { }
        [SupportedOSPlatform(OSPlatformNames.Windows)]
        protected override Task HandleRequest(McInjectJarArchiveRequest request, CancellationToken cancellationToken)
        {
            var args = McInjectJarArchiveArgs.FromJson(request.Args);
            _minecraftAppService.InjectJarArchive(args.JarPath, args.ArchivePath);
            request.Callback(new CallbackResult(true, "", ""));
            return Task.CompletedTask;
        }
    }

    internal class McStartLauncherRequestHandler : McLaunchSeamRequestHandler<McStartLauncherRequest>
    {
        public McStartLauncherRequestHandler(IExclusiveRequestExecutor requestExecutor, IInitializationService initializationService, IMinecraftAppService minecraftAppService) : base(requestExecutor, initializationService, minecraftAppService) { }
        [SupportedOSPlatform(OSPlatformNames.Windows)]
        protected override Task HandleRequest(McStartLauncherRequest request, CancellationToken cancellationToken)
        {
            var args = McStartLauncherArgs.FromJson(request.Args);
            _minecraftAppService.StartLauncher(args.LauncherType, args.EnvironmentVariables, args.InstanceId);
            request.Callback(new CallbackResult(true, "", ""));
            return Task.CompletedTask;
        }
    }

    internal class McLaunchReportStepRequestHandler : McLaunchSeamRequestHandler<McLaunchReportStepRequest>
    {
        public McLaunchReportStepRequestHandler(IExclusiveRequestExecutor requestExecutor, IInitializationService initializationService, IMinecraftAppService minecraftAppService) : base(requestExecutor, initializationService, minecraftAppService) { }
        [SupportedOSPlatform(OSPlatformNames.Windows)]
        protected override Task HandleRequest(McLaunchReportStepRequest request, CancellationToken cancellationToken)
        {
            var args = McLaunchReportStepArgs.FromJson(request.Args);
            _minecraftAppService.ReportLaunchStep(args.InstanceId, args.OperationId, args.Step);
            request.Callback(new CallbackResult(true, "", ""));
            return Task.CompletedTask;
        }
    }

    internal class McLaunchReportProgressRequestHandler : McLaunchSeamRequestHandler<McLaunchReportProgressRequest>
    {
        public McLaunchReportProgressRequestHandler(IExclusiveRequestExecutor requestExecutor, IInitializationService initializationService, IMinecraftAppService minecraftAppService) : base(requestExecutor, initializationService, minecraftAppService) { }
        [SupportedOSPlatform(OSPlatformNames.Windows)]
        protected override Task HandleRequest(McLaunchReportProgressRequest request, CancellationToken cancellationToken)
        {
            var args = McLaunchReportProgressArgs.FromJson(request.Args);
            _minecraftAppService.ReportLaunchProgress(args.InstanceId, args.OperationId, args.Progress);
            request.Callback(new CallbackResult(true, "", ""));
            return Task.CompletedTask;
        }
    }

    internal class McIsCmdAutorunSetRequestHandler : McLaunchSeamRequestHandler<McIsCmdAutorunSetRequest>
    {
        public McIsCmdAutorunSetRequestHandler(IExclusiveRequestExecutor requestExecutor, IInitializationService initializationService, IMinecraftAppService minecraftAppService) : base(requestExecutor, initializationService, minecraftAppService) { }
        [SupportedOSPlatform(OSPlatformNames.Windows)]
        protected override Task HandleRequest(McIsCmdAutorunSetRequest request, CancellationToken cancellationToken)
        {
            request.Callback(new CallbackResult<bool>(_minecraftAppService.IsCmdAutorunSet()));
            return Task.CompletedTask;
        }
    }

    internal class McLaunchCompleteRequestHandler : McLaunchSeamRequestHandler<McLaunchCompleteRequest>
    {
        public McLaunchCompleteRequestHandler(IExclusiveRequestExecutor requestExecutor, IInitializationService initializationService, IMinecraftAppService minecraftAppService) : base(requestExecutor, initializationService, minecraftAppService) { }
        [SupportedOSPlatform(OSPlatformNames.Windows)]
        protected override Task HandleRequest(McLaunchCompleteRequest request, CancellationToken cancellationToken)
        {
            var args = McLaunchCompleteArgs.FromJson(request.Args);
            _minecraftAppService.CompleteLaunch(args.InstanceId, args.OperationId, args.Outcome, args.ErrorReason, args.Message);
            request.Callback(new CallbackResult(true, "", ""));
            return Task.CompletedTask;
        }
    }
}
