namespace Dratavo.Friends.Enums
{
    public enum EmoticonSource
    {
        /// <summary>
        /// Dratavo is 0, so an unset source reads as the service's own emoticons.
        /// </summary>
        Dratavo = 0,
        Twitch
    }
}
