/*
 * Declares a contract that supplies a string token through one parameterless method.
 */
namespace Dratavo.ServiceClients
{
    public interface IServicesTokenProvider
    {
        string GetToken();
    }
}
