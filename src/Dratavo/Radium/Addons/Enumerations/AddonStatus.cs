namespace Dratavo.Radium.Addons.Enumerations
{
    /// <summary>
    /// AddonStatus is used by the AddonInstance class to understand the
    /// state of an installed addon.
    /// </summary>
    public enum AddonStatus
    {
        /// <summary>
        /// An update is avaliable.
        /// </summary>
        OutOfDate = 3,

        /// <summary>
        /// The addon is up to date and was recently updated.
        /// </summary>
        RecentlyUpdated = 4,

        /// <summary>
        /// The addon is up to date.
        /// </summary>
        Normal = 5,

        /// <summary>
        /// The addon is a Working Copy and unmanageable.
        /// </summary>
        WorkingCopy = 6,

        /// <summary>
        /// The addon is ignored and unmanageable.
        /// </summary>
        Ignored = 7,

        /// <summary>
        /// The addon has updates pending...
        /// </summary>
        Pending = 10
    }
}
