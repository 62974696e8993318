namespace Dratavo.Domain.Projects
{
    /// <summary>
    /// Defines different types of game instances.
    /// </summary>
    public enum InstanceType
    {
        /// <summary>
        /// Says whether an instance is a plain game install or a modpack.
        /// </summary>
        GameInstance,
        ModpackInstance
    }
}
