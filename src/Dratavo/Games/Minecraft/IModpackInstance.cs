namespace Dratavo.Games.Minecraft
{
    /// <summary>
    /// A game instance that holds an installed modpack; modpack installers take one (a
    /// MinecraftGameInstance) and work on it.
    /// </summary>
    public interface IModpackInstance
    {
    }
}
