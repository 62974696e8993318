namespace Dratavo.Domain.ModSync
{
    /// <summary>
    /// Results from CreateSyncGroupAsync(..)
    /// </summary>
    public class CreateSyncGroupResult
    {
        /// <summary>
        /// The id of the newly created sync group instance.
        /// -1 if the operation failed.
        /// </summary>
        public int InstanceId { get; set; }

        /// <summary>
        /// The status of the create sync group request.
        /// </summary>
        public CreateSyncGroupStatus Status { get; set; }
    }
}
