namespace Dratavo.Logging
{
    /// <summary>
    /// The ILogger handed to services: writes through the static Logger without a category name.
    /// </summary>
    public class DefaultLogger : LogCategory
    {
    }
}
