/*
 * Token refresh outcomes, numbered from one, so a default zero value matches no member.
 */
namespace Dratavo.Radium.DesktopService.Features.Session
{
    public enum TokenRefreshResult
    {
        Success = 1,
        NoChangeNeeded,
        NeedsLogin,
        Error
    }
}
