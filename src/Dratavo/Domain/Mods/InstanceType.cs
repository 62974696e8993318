namespace Dratavo.Domain.Mods
{
    /// <summary>
    /// Kind of instance that holds mods.
    /// </summary>
    public enum InstanceType
    {
        /// <summary>
        /// Defines a Game Instance, such as War Thunder.
        /// </summary>
        GameInstance,

        /// <summary>
        /// Defines Modpack Instance which is Grouping of Game Mods. Such as Technic.
        /// </summary>
        ModpackInstance,
    }
}
