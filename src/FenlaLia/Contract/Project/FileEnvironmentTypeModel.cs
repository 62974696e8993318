namespace FenlaLia.Contract.Project
{
    /// <summary>
    /// The environment (i.e. client, server or both) that the file is intended for
    /// </summary>
    public enum FileEnvironmentTypeModel
    {
        /// <summary>
        /// Environment is unknown
        /// </summary>
        Unknown = 0,

        /// <summary>
        /// Client
        /// </summary>
        Client = 1,

        /// <summary>
        /// Server
        /// </summary>
        Server = 2,

        /// <summary>
        /// Both client and server
        /// </summary>
        ClientAndServer = 3
    }
}
