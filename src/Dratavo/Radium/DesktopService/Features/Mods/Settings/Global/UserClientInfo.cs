/*
 * Carries a token string and a user ID string, and inherits whatever BaseRequest adds when given
 * UserClientInfo itself as its type argument.
 */
using Dratavo.Radium.DesktopService.Features.Mods.Contracts.Common;

namespace Dratavo.Radium.DesktopService.Features.Mods.Settings.Global
{
    public class UserClientInfo : BaseRequest<UserClientInfo>
    {
        public string Token { get; set; }
        public string UserId { get; set; }
    }
}
