namespace Dratavo.Friends.Enums
{
    /// <summary>
    ///  How to track and prevent duplicate voting in a poll.
    /// </summary>
    public enum GroupPollDuplicateMode
    {
        /// <summary>
        /// Legacy is 0, so a poll with no mode set reads as Legacy.
        /// </summary>
        Legacy = 0,
        PreventByUserID,
        PreventByIP,
        PreventByCookie,
        AllowDuplicates
    }
}
