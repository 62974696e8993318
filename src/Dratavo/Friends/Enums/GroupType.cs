namespace Dratavo.Friends.Enums
{
    /// <summary>
    /// Normal is 0, so an unset type reads as a normal group.
    /// </summary>
    public enum GroupType
    {
        /// <summary>
        ///  A normal group
        /// </summary>
        Normal = 0,

        /// <summary>
        ///  A large group, similar to Dratavo Gaming Friends
        /// </summary>
        Large,

        /// <summary>
        ///  A temporary group
        /// </summary>
        Temporary
    }
}
