/*
 * Declares ModsService, a class with no members or behavior.
 */
namespace Dratavo.Radium.DesktopService.Features.Mods
{
    public class ModsService
    {
    }
}
