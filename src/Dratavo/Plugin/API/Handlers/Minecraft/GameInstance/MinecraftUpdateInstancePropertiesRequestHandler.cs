/*
 * Updates a profile's stored properties: the untyped properties payload is parsed into an update
 * request, the custom profile service applies it to the profile identified by the request's Guid,
 * and the outcome is sent through the callback.
 */
using Dratavo.AppService.Mods;
using FenlaLia.Contract;
using FenlaLia.Contract.Modpack;
using FenlaLia.Contract.Minecraft;
using Dratavo.Plugin.API.Requests.Minecraft.GameInstance;
using Dratavo.Plugin.App.Services;
using Dratavo.Plugin.Request;
using System;
using System.Threading;
using System.Threading.Tasks;
using Client = FenlaLia;

namespace Dratavo.Plugin.API.Handlers.Minecraft.GameInstance
{
	internal class MinecraftUpdateInstancePropertiesRequestHandler : AsyncApiRequestHandlerBase<MinecraftUpdateInstancePropertiesRequest>
	{
		private readonly ICustomProfileAppService _customProfileAppService;

		public MinecraftUpdateInstancePropertiesRequestHandler(IExclusiveRequestExecutor requestExecutor, IInitializationService initializationService, ICustomProfileAppService customProfileAppService) : base(requestExecutor, initializationService, true)
		{
			_customProfileAppService = customProfileAppService;
		}

		protected override Task HandleRequest(MinecraftUpdateInstancePropertiesRequest request, CancellationToken cancellationToken)
		{
			UpdateModpackPropertiesRequest minecraftProperties = null;
			// Parsing is guarded so that a malformed payload gets a failure result carrying the
			// exception message instead of the exception escaping the handler.
			try
			{
				minecraftProperties = BaseServiceRequest<UpdateModpackPropertiesRequest>.FromJson(request.Properties);
			}
			catch (Exception e)
			{
				request.Callback(new Client.Contract.CallbackResult(false, e.Message, ""));
				// Returning here keeps Update from running with a null properties object.
				return Task.CompletedTask;
			}

			_customProfileAppService.Update(request.Guid, minecraftProperties);

			request.Callback(new Client.Contract.CallbackResult(true, "", ""));
			return Task.CompletedTask;
		}
	}
}
