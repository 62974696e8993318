namespace Dratavo.Friends.Enums
{
    /// <summary>
    /// Members count up from 0 and are sent as numbers, so new ones go at the end.
    /// </summary>
    public enum UserReportType
    {
        /// <summary>
        ///  A report triggered by the automated detection system against whispers
        /// </summary>
        Whisper = 0,

        /// <summary>
        ///  A report triggered by the automated detection system against a public group
        /// </summary>
        PublicGroup,

        /// <summary>
        ///  A report triggered by the automated detection system against a private group
        /// </summary>
        PrivateGroup
    }
}
