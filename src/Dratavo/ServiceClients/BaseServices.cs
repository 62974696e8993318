using Newtonsoft.Json;

namespace Dratavo.ServiceClients
{
    /// <summary>
    /// Contains base web service helper calls to make JSON web calls
    /// </summary>
    public abstract class BaseServices
    {
        /// <summary>
        /// Gets or sets the address setting for the service. Should be set
        /// from the assembly that is using this service helper.
        /// </summary>
        public static ServiceUrls Urls;

        /// <summary>
        /// Initialize a new BaseServices object
        /// </summary>
        protected BaseServices()
        {
        }
    }
}
