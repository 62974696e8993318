namespace Dratavo.Friends.Enums
{
    /// <summary>
    /// TextAndVoice is 0, so an unset mode keeps voice enabled.
    /// </summary>
    public enum GroupMode
    {
        /// <summary>
        ///  Text and voice chat enabled
        /// </summary>
        TextAndVoice = 0,

        /// <summary>
        ///  Only text chat is available, voice chat will be disabled
        /// </summary>
        TextOnly
    }
}
