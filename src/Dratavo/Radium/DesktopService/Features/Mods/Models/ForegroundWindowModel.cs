/*
 * This is an immutable pair holding a foreground window type and whether that window is active,
 * both set once by the constructor.
 */
using Dratavo.Platform.Adapter.ForegroundDetection;

namespace Dratavo.Radium.DesktopService.Features.Mods.Models
{
    public class ForegroundWindowModel
    {
        public ForegroundWindowModel(WindowForegroundType windowType, bool isActive)
        {
            this.windowType = windowType;
            this.isActive = isActive;
        }

        public WindowForegroundType windowType { get; private set; }

        public bool isActive { get; private set; }
    }
}
