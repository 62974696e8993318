/*
 * Contract for an installer patch: a name, a test of whether it applies to a given instance and
 * loader version, and an async step that applies it using a ForgeInstallerPatchContext.
 */
using System.Threading.Tasks;
using Dratavo.Domain.Minecraft.ModLoader;

namespace Dratavo.Games.Minecraft.Installers.Patches
{
    internal interface IForgeInstallerPatch
    {
        string Name { get; }
        bool AppliesTo(MinecraftGameInstance instance, MinecraftModLoaderVersion modloader);
        Task ApplyAsync(ForgeInstallerPatchContext context);
    }
}
