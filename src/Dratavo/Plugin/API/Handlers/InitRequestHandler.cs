/*
 * Initializes the API from a request. The settings JSON is turned into domain
 * InitializationSettings and handed to the initialization service, all inside the exclusive
 * executor's ExecuteAsync, which also receives the request's callback. The class derives directly
 * from MediatR's AsyncRequestHandler, not from AsyncApiRequestHandlerBase.
 */
using FenlaLia.Contract;
using Dratavo.Domain.Settings;
using Dratavo.Model.Mapping;
using Dratavo.Plugin.API.Requests;
using Dratavo.Plugin.App.Services;
using Dratavo.Plugin.Request;
using MediatR;
using System;
using System.Threading;
using System.Threading.Tasks;
using Client = FenlaLia;

namespace Dratavo.Plugin.API.Handlers
{
    internal class InitRequestHandler : AsyncRequestHandler<InitRequest>
    {   
        /// <summary>
        /// Typed as IRequestExecutor, but it holds the IExclusiveRequestExecutor given to the
        /// constructor.
        /// </summary>
        private readonly IRequestExecutor _requestExecutor;
        private readonly IInitializationService _initializationService;
        private readonly IModelMapper _modelMapper;

        public InitRequestHandler(IExclusiveRequestExecutor requestExecutor, IInitializationService initializationService, IModelMapper modelMapper)
        {
            _requestExecutor = requestExecutor;
            _initializationService = initializationService;
            _modelMapper = modelMapper;
        }

        protected override async Task Handle(InitRequest request, CancellationToken cancellationToken)
        {
            await _requestExecutor.ExecuteAsync(
                    async () =>
                    {
                        var settings = parseInitSettings(request.InitializationSettingsJson);
                        await _initializationService.Initialize(settings);
                    },
                    request.Callback
                );
        }


        /// <summary>
        /// Parses the JSON into the contract settings model, then maps that model to the domain
        /// type. A null json returns null without parsing, and that null is still passed to
        /// Initialize.
        /// </summary>
        private InitializationSettings parseInitSettings(object json)
        {
            if (json == null)
            {
                return null;
            }

            var contractModel = Client.Contract.Settings.InitializationSettings.FromJson(json);
            return _modelMapper.Map<InitializationSettings>(contractModel);
        }
    }
}
