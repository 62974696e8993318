namespace Dratavo.Radium.Addons
{
    /// <summary>
    /// RepositoryFileType repsents different file types to be displayed
    /// in the file viewer dialog in the Create New Addon wizard.
    /// </summary>
    public enum RepositoryFileType
    {
        /// <summary>
        /// TEXT repsents a valid text file -- identified by non-binary and/or UTF-8 file.
        /// </summary>
        Text =0,
        /// <summary>
        /// BINARY represents a binary file.
        /// </summary>
        Binary
    };
}
