namespace Dratavo.Domain.ModSync
{
    public class SyncedComputer
    {
        /// <summary>
        /// Gets the id of the associated RPC client.
        /// </summary>
        public int ComputerId { get; private set; }

        /// <summary>
        /// Gets the name of the associated RPC client.
        /// </summary>
        public string ComputerName { get; private set; }

        /// <summary>
        /// Gets the guid for the installed instance on this computer.
        /// </summary>
        public string InstanceGuid { get; private set; }

        /// <summary>
        /// Gets the label for the installed instance on this computer.
        /// </summary>
        public string InstanceLabel { get; private set; }

        /// <summary>
        /// Gets a friendly label to display to the user to describe the
        /// computer/instance pair.
        /// </summary>
        public string DisplayLabel
        {
            get
            {
                // String concatenation turns a null ComputerName or InstanceLabel into an empty
                // string, so the result always contains " - ". For example, "Office PC" and "Pack
                // A" give "Office PC - Pack A".
                return ComputerName + " - " + InstanceLabel;
            }
        }
    }
}
