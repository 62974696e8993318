namespace Dratavo.Domain.Projects.Files
{
    /// <summary>
    /// Describes the current channel access this file has.
    /// </summary>
    public enum ProjectRestrictProjectFileAccess
    {
        /// <summary>
        /// Starts at 1; each value widens the channels that can be reached.
        /// </summary>
        None = 1,
        Alpha = 2,
        AlphaAndBeta = 3,
    }
}
