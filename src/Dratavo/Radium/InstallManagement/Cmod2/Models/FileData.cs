namespace Dratavo.Radium.InstallManagement.Cmod2.Models
{
    /// <summary>
    /// The zip file data.
    /// </summary>
    public class FileData
    {
        #region Properties
        /// <summary>
        /// Gets or sets the source file.
        /// </summary>
        public string SourceFile { get; set; }

        /// <summary>
        /// Gets or sets the target file.
        /// </summary>
        public string TargetFile { get; set; }
        #endregion

        #region Create
        /// <summary>
        /// Initializes a new instance of the <see cref="FileData"/> class.
        /// </summary>
        public FileData()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="FileData"/> class.
        /// </summary>
        /// <param name="source">The source file.</param>
        /// <param name="target">The target file.</param>
        public FileData(string source, string target)
        {
            // Both values are stored as given, with no null or path checks; callers decide what
            // counts as valid.
            this.SourceFile = source;
            this.TargetFile = target;
        }
        #endregion
    }
}
