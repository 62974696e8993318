using System.Collections.Generic;
using Dratavo.Radium.DesktopService.Framework;

namespace Dratavo.Radium.DesktopService.Features.Usher
{
    /// <summary>
    /// Provides access to usher cookies.
    /// </summary>
    public interface IUsherServiceManager
    {
        /// <summary>
        /// Returns the cookies for the given user; null or empty user names are not checked here.
        /// </summary>
        List<UsheredCookie> GetUsherCookies(string username);
    }
}
