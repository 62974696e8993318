/*
 * Maps a domain mod-loader version onto the desktop-service model. A null input comes back as
 * null, so callers can map an optional loader without checking it first.
 */
using Dratavo.Domain.Minecraft.ModLoader;
using Dratavo.Games.Minecraft.DesktopService.Models;

namespace Dratavo.Games.Minecraft.DesktopService.Extensions
{
    public static class ModloaderExtensions
    {
        public static MinecraftModloaderVersionModel ToMinecraftModloaderVersionModel(this MinecraftModLoaderVersion modloader)
        {
            if (modloader is null)
            {
                return null;
            }

            // Latest and Recommended become IsLatest and IsRecommended, and the constructor stores
            // Type as its int value.
            return new MinecraftModloaderVersionModel(modloader.Name,
                                                      modloader.Latest,
                                                      modloader.Recommended,
                                                      modloader.MinecraftVersion,
                                                      modloader.Type);
        }
    }
}
