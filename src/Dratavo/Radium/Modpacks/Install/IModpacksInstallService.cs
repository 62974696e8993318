namespace Dratavo.Radium.Modpacks.Install
{
    /// <summary>
    /// The Install and update service for the Modpacks feature on radium.
    /// </summary>
    public interface IModpacksInstallService
    {
        /// <summary>
        /// Queues an install; failures are reported through a failure event, not thrown to the
        /// caller.
        /// </summary>
        void InstallModpack(int projectId, int fileId, string operationId);

        /// <summary>
        /// With asNewInstance the new file is installed as a separate instance; otherwise the
        /// existing instance is updated in place.
        /// </summary>
        void UpdateModpack(string modpackId, int fileId, bool asNewInstance);
    }
}
