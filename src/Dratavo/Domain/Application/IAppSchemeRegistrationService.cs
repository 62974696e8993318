/*
 * Registers a URI scheme name against an application id.
 */
namespace Dratavo.Domain.Application
{
    public interface IAppSchemeRegistrationService
    {
        void Register(string schemeName, string appId);
    }
}
