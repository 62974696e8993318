namespace Dratavo.ServiceClients
{
    /// <summary>
    /// Service to provide the authentication data for the web services
    /// </summary>
    public interface IServicesAuthenticationDataProvider
    {
        /// <summary>
        /// Gets the authentication data for the web services
        /// </summary>
        /// <returns>authentication data</returns>
        ServiceAuthenticationData GetAuthenticationData();
    }
}
