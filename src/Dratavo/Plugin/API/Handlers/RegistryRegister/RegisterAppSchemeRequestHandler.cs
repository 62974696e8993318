/*
 * Registers a scheme name for an app ID through the scheme registration service and reports the
 * outcome through the request's callback. Exceptions inside the try are caught here, logged with
 * the scheme name and message, and answered with success false, so they do not leave
 * HandleRequest.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Dratavo.Plugin.API.Requests.RegistryRegister;
using Dratavo.Plugin.Request;
using Dratavo.Logging;
using FenlaLia.Contract;
using Dratavo.Domain.Application;
using Dratavo.Plugin.App.Services;

namespace Dratavo.Plugin.API.Handlers.RegistryRegister
{
    internal class RegisterAppSchemeRequestHandler : AsyncApiRequestHandlerBase<RegisterAppSchemeRequest>
    {
        private readonly ILogger _logger;
        private readonly IAppSchemeRegistrationService _appSchemeRegistrationService;

        public RegisterAppSchemeRequestHandler(IExclusiveRequestExecutor requestExecutor, ILogger logger, IAppSchemeRegistrationService appSchemeRegistrationService, IInitializationService initializationService) : base(requestExecutor, initializationService, verifyAPIInitialization: true)
        {
            _logger = logger;
            _appSchemeRegistrationService = appSchemeRegistrationService;
        }

        protected override Task HandleRequest(RegisterAppSchemeRequest request, CancellationToken cancellationToken)
        {
            try
            {
                _appSchemeRegistrationService.Register(request.SchemeName, request.AppId);
                // If this callback throws, the catch below runs and the callback is called a
                // second time, with success false.
                request.Callback(new CallbackResult(success: true));
            }
            catch (Exception e)
            {
                _logger.Error($"Failed to register scheme: {request.SchemeName} to registry: {e.Message}");
                // The failure result carries no error text; the exception message goes only to the
                // log.
                request.Callback(new CallbackResult(success: false));
            }
            
            return Task.CompletedTask;
        }
    }
}
