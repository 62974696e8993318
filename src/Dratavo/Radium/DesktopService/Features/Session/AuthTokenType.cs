/*
 * Two kinds of auth token: Mods is zero and MyGames is one.
 */
namespace Dratavo.Radium.DesktopService.Features.Session
{
    public enum AuthTokenType
    {
        Mods,
        MyGames
    }
}
