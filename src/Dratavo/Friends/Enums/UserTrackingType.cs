namespace Dratavo.Friends.Enums
{
    /// <summary>
    ///  Represents the different tracking types
    /// </summary>
    public enum UserTrackingType
    {
        /// <summary>
        ///  Unknown tracking type
        /// </summary>
        Unknown = 0,

        /// <summary>
        ///  Tracking partner server upsell - opening App Store/Google Play
        /// </summary>
        PartnerServerUpsell
    }
}
