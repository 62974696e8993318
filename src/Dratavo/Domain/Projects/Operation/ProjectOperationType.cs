namespace Dratavo.Domain.Projects.Operation
{
    /// <summary>
    /// Matches the Radium ProjectOperationType protobuf enum.
    /// Integer values are preserved for wire compatibility.
    /// </summary>
    public enum ProjectOperationType
    {
        /// <summary>
        /// The numbers must match the wire values on the other side.
        /// </summary>
        Unspecified = 0,
        Install = 1,
        Update = 2,
        Delete = 3,
        Import = 4,
        Export = 5,
        Download = 6
    }
}
