namespace Dratavo.Domain.Modpacks.Projects
{
    /// <summary>
    /// Plain mutable pair with no validation; any int, including zero or negative, is accepted.
    /// </summary>
    public class ProjectFileIdentifier
    {

        /// <summary>
        /// Gets or sets project id.
        /// </summary>
        public int ProjectId { get; set; }

        /// <summary>
        /// Gets or sets file id.
        /// </summary>
        public int FileId { get; set; }
    }
}
