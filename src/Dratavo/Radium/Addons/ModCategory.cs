namespace Dratavo.Radium.Addons
{
    /// <summary>
    /// The kind of content an installed mod is. Updating all mods of a game instance takes
    /// addons, plugins, mods and configs.
    /// </summary>
    public enum ModCategory
    {
        Addon,
        Plugin,
        Mod,
        Config
    }
}
