/*
 * Imports a game instance from a zip archive: the request's untyped arguments are parsed into
 * import arguments, the app service gets the source zip path and delete-source flag, and success
 * is reported through the callback.
 */
using Dratavo.AppService.Minecraft;
using FenlaLia.Contract.Minecraft;
using FenlaLia.Contract.Modpack;
using Dratavo.Plugin.API.Requests.Minecraft.GameInstance;
using Dratavo.Plugin.App.Services;
using Dratavo.Plugin.Request;
using System.Threading;
using System.Threading.Tasks;
using Client = FenlaLia;

namespace Dratavo.Plugin.API.Handlers.Minecraft.GameInstance
{
	internal class MinecraftTaskImportInstanceRequestHandler : AsyncApiRequestHandlerBase<MinecraftTaskImportInstanceRequest>
	{
		private readonly IMinecraftAppService _minecraftAppService;

		public MinecraftTaskImportInstanceRequestHandler(IExclusiveRequestExecutor requestExecutor, IInitializationService initializationService, IMinecraftAppService minecraftAppService) : base(requestExecutor, initializationService, true)
		{
			_minecraftAppService = minecraftAppService;
		}

		protected override Task HandleRequest(MinecraftTaskImportInstanceRequest request, CancellationToken cancellationToken)
		{
			// Args is converted through FromJson; an exception there ends the method before the
			// import starts or the callback runs.
			var convertedArgs = ImportModpackArgs.FromJson(request.Args);
			_minecraftAppService.ImportInstance(convertedArgs.SourceZipPath, convertedArgs.DeleteSource);

			request.Callback(new Client.Contract.CallbackResult(true, "", ""));

			// Nothing is awaited here, so an already completed task is returned.
			return Task.CompletedTask;
		}
	}
}
