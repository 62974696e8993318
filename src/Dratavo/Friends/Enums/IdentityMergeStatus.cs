namespace Dratavo.Friends.Enums
{
    /// <summary>
    ///  Represents the status of a user's identity.
    /// </summary>
    public enum IdentityMergeStatus
    {
        /// <summary>
        ///  The identity is either in progress of being merged, or has been unmerged.
        /// </summary>
        Unmerged = 0,

        /// <summary>
        ///  The identity has been provisioned automatically from another identity.
        /// </summary>
        AutoProvisioned,

        /// <summary>
        ///  The identity has been merged with a primary identity.
        /// </summary>
        Merged,

        /// <summary>
        ///  The identity stopped attempting to merge because of an unknown error.
        /// </summary>
        Failed
    }
}
