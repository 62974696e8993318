namespace Dratavo.ServiceClients
{
    /// <summary>
    /// Static class to hold authentication information
    /// </summary>
    public static class ServiceAuthentication
    {
        private static string _token;
        private static string _userId;

        /// <summary>
        /// Gets or sets the value of the web service authentication token
        /// </summary>
        public static string Token
        {
            get { ServicesConfiguration.RefreshSession(); return _token; }
            set { _token = value; }
        }

        /// <summary>
        /// Gets or sets the value of the web service authenticated user Id
        /// </summary>
        public static string UserId
        {
            get { ServicesConfiguration.RefreshSession(); return _userId; }
            set { _userId = value; }
        }
    }
}
