/*
 * Service model reporting a token refresh: the token type, the refresh result, and a new token
 * tagged with ServiceOptional.
 */
using Dratavo.Radium.DesktopService.Framework;

namespace Dratavo.Radium.DesktopService.Features.Session
{
    public class TokenRefreshedRequest : IDesktopServiceModel
    {
        #region Props

        public AuthTokenType Type { get; set; }

        [ServiceOptional] public string NewToken { get; set; }

        public TokenRefreshResult Result { get; set; }

        #endregion
    }
}
