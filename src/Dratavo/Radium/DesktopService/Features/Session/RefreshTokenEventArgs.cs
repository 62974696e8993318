/*
 * Event arguments carrying a token refresh result together with the type of auth token involved.
 */
using System;
using Dratavo.Radium.DesktopService.Framework;

namespace Dratavo.Radium.DesktopService.Features.Session
{
    public class RefreshTokenEventArgs : EventArgs, IDesktopServiceModel
    {

        public TokenRefreshResult Result { get; set; }
        public AuthTokenType Type { get; set; }
    }
}
