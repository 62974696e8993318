namespace FenlaLia.Contract.Project
{
    /// <summary>
    /// Type of Project
    /// </summary>
    public enum ProjectType
    {
        /// <summary>
        /// Is a mod project
        /// </summary>
        Mod = 0,

        /// <summary>
        /// Is a modpack project
        /// </summary>
        Modpack = 1,

        /// <summary>
        /// Is a vanilla modpack
        /// </summary>
        VanillaModpack = 2
    }
}
