namespace Dratavo.Friends.Enums
{
    /// <summary>
    ///  Represents a subtype for a specific group type.
    /// </summary>
    public enum GroupSubType
    {
        /// <summary>
        ///  Specifies a custom group.
        /// </summary>
        Custom = 0,

        /// <summary>
        ///  Specifies a Guild group.
        /// </summary>
        Guild,

        /// <summary>
        ///  Specifies a Stream group.
        /// </summary>
        Stream,

        /// <summary>
        ///  Specifies a WoW Neutral group.
        /// </summary>
        WowNeutral,

        /// <summary>
        ///  Specifies a WoW Alliance group.
        /// </summary>
        WowAlliance,

        /// <summary>
        ///  Specifies a WoW Horde group.
        /// </summary>
        WowHorde,
    }
}
