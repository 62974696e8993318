/*
 * Builds a fresh MinecraftSettings whose MinecraftRoot is the resolver's default Minecraft root;
 * all other properties keep their initial values.
 */
using Dratavo.Domain.Minecraft.Launcher;
using Dratavo.Domain.Settings.Minecraft;

namespace Dratavo.AppService.Minecraft;

internal class MinecraftSettingsFactory : IMinecraftSettingsFactory
{
    private readonly IMinecraftPathResolver _minecraftPathResolver;
    public MinecraftSettingsFactory(IMinecraftPathResolver minecraftPathResolver)
    {
        _minecraftPathResolver = minecraftPathResolver;
    }

    public MinecraftSettings Create()
    {
        return new MinecraftSettings()
        {
            MinecraftRoot =  _minecraftPathResolver.GetDefaultMinecraftRoot(),
        };
    }
}
