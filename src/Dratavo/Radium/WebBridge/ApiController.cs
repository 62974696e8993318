/*
 * Empty base class; AddController accepts only controller instances that cast to it.
 */
namespace Dratavo.Radium.WebBridge
{
    public class ApiController
    {
    }
}
