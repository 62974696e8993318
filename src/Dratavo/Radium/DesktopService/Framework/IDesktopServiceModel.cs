namespace Dratavo.Radium.DesktopService.Framework
{
    /// <summary>
    /// Marks a model that desktop services send to the UI and take back from it.
    /// </summary>
    public interface IDesktopServiceModel
    {
    }
}
