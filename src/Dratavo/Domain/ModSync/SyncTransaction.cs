namespace Dratavo.Domain.ModSync
{
    using System;

    /// <summary>
    /// Describes a pending sync transaction
    /// </summary>
    public class SyncTransaction
    {
        /// <summary>
        /// Gets the type of the transaction.
        /// </summary>
        public SyncTransactionType Type { get; set; }

        /// <summary>
        /// The mod id of the addon. This field does not apply to ModSwap install instructions.
        /// </summary>
        public int AddonId { get; set; }

        /// <summary>
        /// The file id of the addon. This field does not apply to ModSwap install instructions.
        /// </summary>
        public int FileId { get; set; }

        /// <summary>
        /// Only used for serialization / deserialization.
        /// </summary>
        private SyncTransaction()
        {
        }

        /// <summary>
        /// Initializes a new instance of the SyncTransaction class.
        /// </summary>
        public SyncTransaction(SyncTransactionType type, int addonID, int fileID)
        {
            // Values are stored without validation. AddonId and FileId are kept even for
            // transaction types where, per their docs, they do not apply. The public setters can
            // change all three after construction.
            this.Type = type;
            this.AddonId = addonID;
            this.FileId = fileID;
        }
    }
}
