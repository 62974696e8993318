namespace Dratavo.Friends.Enums
{
    /// <summary>
    ///  Represents the activity type of an overlapping presence activity.
    /// </summary>
    public enum PresenceActivityType
    {
        /// <summary>
        ///  The user is playing a game.
        /// </summary>
        Playing = 0,

        /// <summary>
        ///  The user is watching a stream.
        /// </summary>
        Watching = 1,

        /// <summary>
        ///  The user is streaming a game.
        /// </summary>
        Broadcasting = 2
    }
}
