/*
 * Contract with one method that creates an options file for a given game instance.
 */
using Dratavo.Games.Minecraft;

namespace Dratavo.Games.Minecraft
{
    public interface IModpackOptionsService
    {
        void CreateOptionsFile(MinecraftGameInstance instance);
    }

}
