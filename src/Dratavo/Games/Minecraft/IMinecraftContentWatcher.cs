/*
 * Contract with a single method that starts watching the given path.
 */
namespace Dratavo.Games.Minecraft
{
    public interface IMinecraftContentWatcher
    {
        void Watch(string path);
    }
}
