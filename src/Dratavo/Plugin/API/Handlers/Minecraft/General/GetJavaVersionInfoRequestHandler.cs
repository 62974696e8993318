/*
 * Looks up details for the Java version the caller selected and returns them. The Minecraft app
 * service is called synchronously, and its model is sent as callback data with success true. The
 * method then returns an already completed task, because there is nothing to await.
 */
using Dratavo.AppService.Minecraft;
using Dratavo.Plugin.API.Requests.Minecraft.General;
using Dratavo.Plugin.App.Services;
using FenlaLia.Contract;
using Dratavo.Radium.Minecraft.DesktopService.Models;
using System.Threading;
using System.Threading.Tasks;

namespace Dratavo.Plugin.API.Handlers.Minecraft.General;

internal class GetJavaVersionInfoRequestHandler : AsyncApiRequestHandlerBase<GetJavaVersionInfoRequest>
{
    private readonly IMinecraftAppService _minecraftAppService;

    public GetJavaVersionInfoRequestHandler(IRequestExecutor requestExecutor, IInitializationService initializationService, IMinecraftAppService minecraftAppService) :
        base(requestExecutor, initializationService, true)
    {
        _minecraftAppService = minecraftAppService;
    }


    protected override Task HandleRequest(GetJavaVersionInfoRequest request, CancellationToken cancellationToken)
    {
        MinecraftJavaInfoModel javaVersionInfo = _minecraftAppService.GetJavaVersionInfoModel(request.SelectedJavaVersion);
        request.Callback(new CallbackResult<MinecraftJavaInfoModel>(true, "", "") { data = javaVersionInfo });
        return Task.CompletedTask;
    }
}
