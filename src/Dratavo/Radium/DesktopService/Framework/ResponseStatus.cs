/*
 * Service response outcomes, numbered from one, so a default zero value matches no member.
 */
namespace Dratavo.Radium.DesktopService.Framework
{
    public enum ResponseStatus
    {
        Success = 1,
        Error,
        Timeout
    }
}
