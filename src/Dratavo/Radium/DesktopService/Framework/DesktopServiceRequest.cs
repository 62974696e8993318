/*
 * Request model with no members of its own beyond implementing IDesktopServiceModel.
 */
namespace Dratavo.Radium.DesktopService.Framework
{
    public class DesktopServiceRequest : IDesktopServiceModel
    {
    }
}
