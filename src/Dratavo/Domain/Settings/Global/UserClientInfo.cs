/*
 * Holds a token string whose private setter nothing in this class assigns.
 */
namespace Dratavo.Domain.Settings.Global
{
    public class UserClientInfo
    {
        public string Token { get; private set; }
    }
}
