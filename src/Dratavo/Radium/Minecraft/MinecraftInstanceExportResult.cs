namespace Dratavo.Radium.Minecraft
{
    /// <summary>
    /// Model containing the overall results of an export operation.
    /// </summary>
    public class MinecraftInstanceExportResult
    {
        /// <summary>
        /// Message describing the results of the operation.
        /// </summary>
        public string Message { get; set; }

        /// <summary>
        /// Flag indicating whether or not the operation was successful.
        /// </summary>
        public bool Success { get; set; }

        /// <summary>
        /// Filepath of the generated package.
        /// </summary>
        public string ResultPath { get; set; }
    }
}
