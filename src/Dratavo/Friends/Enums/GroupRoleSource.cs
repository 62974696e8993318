namespace Dratavo.Friends.Enums
{
    /// <summary>
    /// Dratavo is 0, so a role with no source set counts as internal.
    /// </summary>
    public enum GroupRoleSource
    {
        /// <summary>
        ///  The role was created internally
        /// </summary>
        Dratavo = 0,

        /// <summary>
        ///  The role was created from an external Twitch subscription
        /// </summary>
        Twitch,

        /// <summary>
        ///  The role was created from an external YouTube subscription
        /// </summary>
        YouTube
    }
}
